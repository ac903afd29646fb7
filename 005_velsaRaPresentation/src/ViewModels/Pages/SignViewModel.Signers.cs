/*
 * Builds the sign page's signer choices: personal signing, each organization the person
 * represents, and the first connected token. LoadSignersAsync fetches the person's certificates
 * and organizations, then calls TokenChoiceAsync. That method opens the token without a PIN
 * through SigningCertificateOnTokenAsync to find its signing certificate and match it to an
 * organization. The results land in _certificates, _orgList and _token, which the rest of
 * SignViewModel reads, and in the token texts that gate CanTokenSign.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Org;
using velsaRa.Domain.Tokens;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

public sealed partial class SignViewModel
{
    /// <summary>
    /// Builds the signer list: personal (the remote signing certificate), each organization the
    /// person represents with the role claimed for it, and the connected token with whom it signs for.
    /// </summary>
    private async Task LoadSignersAsync()
    {
        IsLoadingSigners = true;
        bool extrasFailed = false;
        if (_sessions.Current is not null)
        {
            // Both requests start before either is awaited, so they run at the same time.
            var certs = _certs.ListAsync();
            var orgs = _orgs.ListAsync(Lang);
            var certList = await certs;
            var orgList = await orgs;
            _certificates = certList.IsSuccess ? certList.Value.Certificates : [];
            _orgList = orgList.IsSuccess ? orgList.Value : [];
            // A failed list is replaced by an empty one; the flag is passed on so the token choice
            // can block signing instead of guessing the token's organization.
            extrasFailed = certList.IsFailure || orgList.IsFailure;
            Placement.SignerName = _sessions.Current?.FullName ?? string.Empty;
        }
        else
        {
            _certificates = [];
            _orgList = [];
        }

        // The key of the current choice is kept so the same signer is reselected after the
        // rebuild.
        var keep = SelectedChoice?.Key;
        var choices = new List<SignerChoice>
        {
            new(SignerKind.Personal, T("Sign_Choice_Personal"), _sessions.Current?.FullName ?? string.Empty)
            {
                StateText = SigningCertificate() is null ? T("Sign_Choice_NoCert") : string.Empty,
                StateVariant = "Warning",
            },
        };
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Organizations without an ETSI id are skipped, and seen.Add keeps only the first entry
        // per id, compared ordinally.
        foreach (var org in _orgList.Where(o => !string.IsNullOrWhiteSpace(o.Etsi) && seen.Add(o.Etsi!)))
        {
            var role = RoleText(org.Role);
            choices.Add(new SignerChoice(SignerKind.Organization, org.Name, org.Etsi + (role is null ? "" : " · " + role))
            {
                OrgEtsi = org.Etsi, OrgName = org.Name, ClaimedRole = role,
                StateText = role is null ? T("Sign_Choice_NoRole") : string.Empty, StateVariant = "Warning",
            });
        }
        // The token choice is always added last, even when no token is found.
        choices.Add(await TokenChoiceAsync(extrasFailed));

        SignerChoices.Clear();
        foreach (var c in choices)
            SignerChoices.Add(c);
        // Falls back to the personal choice, which is always at index 0.
        SelectedChoice = choices.FirstOrDefault(c => c.Key == keep) ?? choices[0];
        // Raised after the rebuild so bindings reread these flags against the new choices and
        // session.
        OnPropertyChanged(nameof(IsClaimedRoleMissing));
        OnPropertyChanged(nameof(CanStartPhone));
        IsLoadingSigners = false;
    }

    /// <summary>The token choice: the first token found, whom its signing certificate names and the organization it was issued for.</summary>
    private async Task<SignerChoice> TokenChoiceAsync(bool extrasFailed)
    {
        // Token texts are cleared first so a previous token's signer or block text does not
        // linger.
        TokenSignerValue = TokenSignerBlock = string.Empty;
        var found = await _tokens.DiscoverAllAsync();
        // Only the first discovered token is used.
        _token = found.IsSuccess ? found.Value.FirstOrDefault() : null;
        TokenReady = _token is not null;
        TokenProblem = TokenReady ? string.Empty : T("Sign_Token_None");
        if (_token is not { } token)
            return new SignerChoice(SignerKind.Token, T("Sign_Choice_Token"), TokenProblem);

        // While this is true, CanTokenSign stays false; the finally block resets it even when
        // reading the token throws.
        TokenSignerResolving = true;
        try
        {
            var der = await SigningCertificateOnTokenAsync(token);
            if (der is null)
            {
                TokenSignerBlock = T("Sign_Token_NoSignCert");
                return new SignerChoice(SignerKind.Token, token.Info.Label, token.Info.SerialNumber) { TokenSerial = token.Info.SerialNumber };
            }

            // The person's certificate list tells whether the token was issued for an organization;
            // without it that cannot be known, so signing waits for a refresh. The demo card signs as the person.
            var org = TokenCertificateScope.Find(der, _certificates)?.Organization;
            // The role is looked up by the organization's ETSI id in the person's organization
            // list; an unlisted organization or an undefined role gives null.
            var role = org is null ? null : RoleText(_orgList.FirstOrDefault(o => o.Etsi == org.Etsi)?.Role);
            var name = SubjectName(der);
            // For example, a subject name A and an organization named B give "A — B".
            TokenSignerValue = org is null ? name : name + " — " + org.Name;
            // Outside demo mode, a failed extras load blocks signing and takes precedence over the
            // missing-role block.
            if (extrasFailed && !DemoMode.IsActive)
                TokenSignerBlock = T("Sign_Token_ExtrasFailed");
            else if (org is not null && role is null)
                TokenSignerBlock = ClaimedRoleMissingText;
            return new SignerChoice(SignerKind.Token, token.Info.Label, TokenSignerValue)
            {
                TokenSerial = token.Info.SerialNumber,
                IsOrgToken = org is not null,
                OrgEtsi = org?.Etsi,
                OrgName = org?.Name ?? string.Empty,
                ClaimedRole = role,
            };
        }
        finally
        {
            TokenSignerResolving = false;
        }
    }

    /// <summary>The token's first certificate with the non-repudiation usage, read without a PIN.</summary>
    private async Task<byte[]?> SigningCertificateOnTokenAsync(DiscoveredToken token)
    {
        // No PIN is passed, so the session is not logged in and only objects readable without
        // login are listed.
        var opened = await _tokens.OpenAsync(token.Provider.Id, token.Info.Id);
        if (opened.IsFailure)
            return null;
        // await using disposes the session on every return path.
        await using var session = opened.Value;
        var objects = await session.ListObjectsAsync();
        if (objects.IsFailure)
            return null;
        foreach (var o in objects.Value.Where(o => o.Kind == TokenObjectKind.Certificate))
        {
            var der = await session.ReadCertificateAsync(o.Id);
            // A certificate that cannot be read or parsed is skipped rather than failing the
            // search.
            if (der.IsFailure)
                continue;
            try
            {
                using var cert = X509CertificateLoader.LoadCertificate(der.Value);
                // Returns the first certificate whose key usage includes non-repudiation; the
                // method gives null when none does or when the token cannot be opened or listed.
                if (cert.Extensions.OfType<X509KeyUsageExtension>().Any(k => k.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation)))
                    return der.Value;
            }
            catch (CryptographicException)
            {
            }
        }
        return null;
    }

    /// <summary>The role claimed when signing for an organization: the person's role in it; null when unknown.</summary>
    private string? RoleText(OrgRole? role) => role is { } r && Enum.IsDefined(r) ? T("Sign_Role_" + r) : null;
}
