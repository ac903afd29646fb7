/*
 * Works out, from the token snapshot, which certificates, keys and issuer each token has, and runs
 * the certificate-issuance sheet and its commands. The helpers read `_snapshot.ObjectsOf(serial)`
 * on every call and compute the result again each time. Those results feed `IssueBlockReason` and
 * `RequestedIssuer`, which gate `StartIssue`. `StartIssue` and `ResumeWrite` copy and clear
 * `IssuePin`, set `_issueState` to Running and hand the work to `_flow` through `RunIssueAsync`.
 * Progress and the final state are posted back through `_ui.Post` before `Render()`. The supersede
 * prompt pauses the flow on `_supersedeAnswer` until `ContinueSupersede` completes it or the issue
 * is cancelled.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Certificates;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Objects that `EidTokenCertificate.Parse` returns null for are dropped. When `RevokedSerials`
    /// is null an empty set is passed, so no certificate is matched as revoked.
    /// </summary>
    private List<EidTokenCertificate> CertificatesOf(string serial)
    {
        var revoked = RevokedSerials ?? [];
        return _snapshot.ObjectsOf(serial).Select(o => EidTokenCertificate.Parse(o, revoked))
            .Where(c => c is not null).Select(c => c!).ToList();
    }

    private List<EidTokenObject> KeysOf(string serial) =>
        _snapshot.ObjectsOf(serial).Where(o => o.Kind == EidObjectKind.PrivateKey).ToList();

    /// <summary>
    /// Besides the certificates, this tells `EidCertState.Of` whether `RevokedSerials` is loaded at
    /// all, because `CertificatesOf` treats a missing list the same as an empty one.
    /// </summary>
    private EidCertState CertState(string serial) =>
        EidCertState.Of(_snapshot.ObjectsOf(serial), CertificatesOf(serial), RevokedSerials is not null, _now());

    /// <summary>
    /// Only CA certificates flagged `IsToken` are offered to the resolver, each keyed by its serial
    /// in hex.
    /// </summary>
    private IEnumerable<TokenCaRow> CaTokenRows =>
        _caCertificates.Where(c => c.IsToken)
            .Select(c => new TokenCaRow(CertificateSerial.Hex(c.SerialNumber), c.Organization));

    private TokenIssuer? IssuerOf(string serial)
    {
        EidTokenCertificate[] certificates = CertificatesOf(serial).ToArray();
        // A token with no parsed certificates gets no issuer, and the stored issuer record is not
        // consulted. Otherwise the resolver gets the token's certificate serials, the token CA
        // rows and `_records.Issuer(serial)`.
        return certificates.Length == 0
            ? null
            : TokenIssuerResolver.Resolve(
                certificates.Select(c => c.SerialHex).ToHashSet(StringComparer.Ordinal),
                CaTokenRows,
                _records.Issuer(serial));
    }

    /// <summary>
    /// Returns the earliest expiry across all key roles in `EidKeyPolicy.Roles`, but only if every
    /// role has a key with a currently valid certificate on the same key id. If SIGN ends a year
    /// before AUTH, the SIGN end is returned.
    /// </summary>
    private DateTimeOffset? ValidPairNotAfter(string serial)
    {
        IReadOnlyList<EidTokenObject> objects = _snapshot.ObjectsOf(serial);
        var certificates = CertificatesOf(serial);
        var bounds = new List<DateTimeOffset>();
        foreach (EidKeyRole role in EidKeyPolicy.Roles)
        {
            byte[]? keyId = EidKeyPolicy.KeyId(role, objects);
            EidTokenCertificate? pair = keyId is null
                ? null
                : certificates.FirstOrDefault(c => c.KeyId.SequenceEqual(keyId) && c.IsValid(_now()));
            // A missing key id, a missing or invalid certificate, or a null `NotAfter` for any
            // single role makes the whole result null.
            if (pair?.NotAfter is not { } validTill)
                return null;
            bounds.Add(validTill);
        }
        return bounds.Min();
    }

    private bool EnrollmentEnabled => PortalFeatures.CertEnrollment && _enrollment.IsEnabled;

    /// <summary>
    /// Null retry info counts as not locked. Only an explicit zero PIN count, or the token's own
    /// flag, locks.
    /// </summary>
    private bool PinLocked(EidTokenInfo token) => token.IsUserPinLocked ||
                                                  _snapshot.RetriesOf(token.Serial)?.Pin is 0;

    private bool PukLocked(EidTokenInfo token) => token.IsSoPinLocked ||
                                                  _snapshot.RetriesOf(token.Serial)?.Puk is 0;

    /// <summary>Границы PIN токена; токен не отдал — норма 4–16.</summary>
    private static (int Min, int Max) PinRange(EidTokenInfo? token)
    {
        // Token says 6–8: min=max(4,6)=6, then 8≥6 so max=min(16,8)=8, giving (6,8). Token says
        // min 20 and max 0: max falls back to 16, and the final `Math.Max` lifts it to give
        // (20,20).
        int declaredMin = token?.MinPinLength ?? 0, declaredMax = token?.MaxPinLength ?? 0;
        int min = Math.Max(4, declaredMin);
        int max = declaredMax >= min ? Math.Min(16, declaredMax) : 16;
        return (min, Math.Max(min, max));
    }

    /// <summary>
    /// Only ASCII 0–9 pass. An empty string always fails because min is at least 4.
    /// </summary>
    private static bool ValidDigits(string s, (int Min, int Max) range) =>
        s.Length >= range.Min && s.Length <= range.Max && s.All(c => c is >= '0' and <= '9');

    private TokenIssueScope IssueScope(EidTokenInfo token) =>
        TokenIssueScope.Resolve(
            hasCertificates: CertificatesOf(token.Serial).Count > 0,
            issuer: IssuerOf(token.Serial),
            representable: _orgsLoad == Load.Loaded ? _representable.Select(o => o.Etsi).ToHashSet(StringComparer.Ordinal) : null,
            orgListFailed: _orgsLoad == Load.Failed,
            caListPending: _certsLoad == Load.Loading);

    /// <summary>
    /// A null option, or one without an ETSI code, yields null, which callers turn into a personal
    /// issuer.
    /// </summary>
    private TokenOrganization? Picked(TokenOrgOption? option) =>
        option?.Etsi is { } etsi ? _representable.FirstOrDefault(o => o.Etsi == etsi) : null;

    private TokenIssuer? RequestedIssuer(EidTokenInfo token)
    {
        TokenIssueScope scope = IssueScope(token);
        // A null result, for any kind other than Choose or Locked, makes `StartIssue` do nothing.
        return scope.Kind switch
        {
            TokenIssueScopeKind.Choose => Picked(SelectedIssueOrg) is { } organization
                ? TokenIssuer.For(organization) : TokenIssuer.Personal,
            TokenIssueScopeKind.Locked => scope.Issuer,
            _ => null,
        };
    }

    private string? IssueBlockReason(EidTokenInfo token)
    {
        // Checks run in order: PIN lock, then issue scope, then PIN format. Null means issuing is
        // allowed.
        if (PinLocked(token))
            return TokenMessages.T(_l10n, "reasonPINLocked");
        switch (IssueScope(token).Kind)
        {
            case TokenIssueScopeKind.Waiting or TokenIssueScopeKind.Pending: return TokenMessages.T(_l10n, "reasonOrgLoading");
            case TokenIssueScopeKind.ListFailed: return TokenMessages.T(_l10n, "reasonOrgFailed");
            case TokenIssueScopeKind.OrgNotRepresented: return TokenMessages.T(_l10n, "reasonOrgNotRepresented");
            case TokenIssueScopeKind.Personnel: return TokenMessages.T(_l10n, "reasonScopeUnknown");
            // Choose is still blocked while the org list is loading, so the picker is not used on
            // a partial list.
            case TokenIssueScopeKind.Choose when _orgsLoad == Load.Loading:
                return TokenMessages.T(_l10n, "reasonOrgLoading");
        }

        (int min, int max) = PinRange(token);
        return ValidDigits(IssuePin, (min, max))
            ? null
            : TokenMessages.F(_l10n, "reasonPIN", min, max);
    }

    private bool HasActiveCertificate(EidTokenInfo? token) =>
        token is not null && CertificatesOf(token.Serial).Any(c => c.IsValid(_now()));

    private TokenIssuer? FormatIssuer(EidTokenInfo? token)
    {
        // In Rebrand mode the token keeps the issuer it already resolves to. Otherwise the
        // format-sheet pick applies, falling back to personal.
        if (_formatMode == TokenFormatMode.Rebrand && token is not null && IssuerOf(token.Serial) is { } kept)
            return kept;
        return Picked(SelectedFormatOrg) is { } organization ? TokenIssuer.For(organization) : TokenIssuer.Personal;
    }

    private List<byte[]> ProfileCertificates() =>
        new[] { CaCertificateBytes("SIGN"), CaCertificateBytes("AUTH") }.OfType<byte[]>().ToList();

    private PersonName? Profile => _sessions.Current is { } session
        ? PersonName.FromPortalPollName(session.FullName)
        : null;

    private string RuleLabel(TokenIssuer issuer, string? serial)
    {
        var namingCertificates = ProfileCertificates();
        // For an existing token, its own certificates are added to the CA certificates that the
        // label rule may read names from.
        if (serial is not null)
            namingCertificates.AddRange(CertificatesOf(serial).Select(c => c.Der));
        return TokenLabel.For(issuer, Profile, namingCertificates);
    }

    private string IssuerName(TokenIssuer issuer) =>
        issuer.Organization?.Name ?? TokenMessages.T(_l10n, "personalOption");

    private string IssueText(TokenIssuer issuer, bool done) =>
        issuer.Organization is { } organization
            ? TokenMessages.F(_l10n, done ? "issueDoneOrg" : "issueForOrg", organization.Name)
            : TokenMessages.T(_l10n, done ? "issueDonePersonal" : "issueForPersonal");

    /// <summary>
    /// Converted to local time and formatted with the invariant culture, so the separators do not
    /// follow the user's locale.
    /// </summary>
    private static string Date(DateTimeOffset d) => d.ToLocalTime().ToString("yyyy.MM.dd", CultureInfo.InvariantCulture);

    // -- Commands -------------------------------------------------------

    [RelayCommand]
    private void Select(string id)
    {
        var entry = _snapshot.Entries.FirstOrDefault(e => e.Id == id);
        // An id missing from the snapshot leaves the selection unchanged.
        if (entry is null) return;
        _selection = entry;
        Render();
    }

    [RelayCommand]
    private void ToggleRow(string role)
    {
        // `Remove` returns false when the role was collapsed, so the same call both collapses and
        // expands.
        if (!_expandedRoles.Remove(role)) _expandedRoles.Add(role);
        Render();
    }

    [RelayCommand]
    private void Open(string which)
    {
        // Unknown sheet names and foreign tokens are ignored. Each branch below resets only the
        // inputs and state of its own sheet.
        if (!Enum.TryParse(which, out TokenSheet sheet)) return;
        if (Current?.IsForeign ?? false) return;

        EidTokenInfo? carrier = TokenOf(Current);
        if (sheet == TokenSheet.Certificate)
        {
            _renewRequested = false;
            IssuePin = string.Empty;
            // Preselects the organization chosen in a format run on this same token; otherwise the
            // first option is used.
            string? start = _formatChoice is { } choice && choice.Serial == carrier?.Serial
                ? choice.Etsi : null;
            SelectedIssueOrg = OrgOptions.FirstOrDefault(o => o.Etsi == start) ?? OrgOptions.FirstOrDefault();
            var pending = carrier is null ? null : _records.Pending(carrier.Serial, _now());
            // A pending issuance record reopens the sheet as Failed at the Write step, which
            // offers `ResumeWrite` instead of a fresh start.
            _issueState = pending is null ? IssueState.Idle : new IssueState(
                IssueStateKind.Failed, IssueStep.Write, null, null, null, false, null);
        }
        if (sheet == TokenSheet.Test)
        {
            TestPin = string.Empty;
            _testState = ActionState.Idle;
        }
        if (sheet == TokenSheet.Pin)
        {
            NewPin = NewPinConfirm = OldPin = UnblockPin = UnblockPinConfirm = UnblockPuk = string.Empty;
            _changeState = _unblockState = ActionState.Idle;
        }
        if (sheet == TokenSheet.Format)
        {
            _showInitForm = false;
            ClearInit();
            _initState = ActionState.Idle;
            _formatMode = null;
            _revokeChecked = false;
            SelectedFormatOrg = OrgOptions.FirstOrDefault();
        }
        // `_sheetEntry` fixes the target, so `SheetToken` keeps pointing at this entry even if the
        // selection changes later.
        _sheetEntry = Current;
        _sheet = sheet;
        Render();
    }

    [RelayCommand]
    private void Close()
    {
        // The sheet cannot be closed while any of its operations is still running.
        if (_issueState.IsBusy || _initState.IsRunning || _testState.IsRunning || _changeState.IsRunning || _unblockState.IsRunning)
            return;
        _sheet = TokenSheet.None;
        Render();
    }

    private EidTokenInfo? SheetToken => TokenOf(_sheetEntry ?? Current);

    private string? SheetBlankReader =>
        (_sheetEntry?.Reader is { } reader && _snapshot.BlankCards.Any(c => c.ReaderName == reader))
            ? reader : null;

    [RelayCommand]
    private void ConfirmRenew()
    {
        _renewRequested = true;
        Render();
    }

    [RelayCommand]
    private void ReloadPersonExtras()
    {
        LoadPersonExtras();
    }

    [RelayCommand]
    private void StartIssue()
    {
        EidTokenInfo? token = SheetToken;
        // The same gates as the UI are checked again here, because the command can run without
        // them.
        if (token is null || IssueBlockReason(token) is not null) return;
        if (RequestedIssuer(token) is not { } requested) return;
        string label = RuleLabel(requested, token.Serial);
        _issuingFor = requested;
        // The PIN is copied before the bound property is cleared, so the flow still receives it.
        string pin = IssuePin;
        IssuePin = string.Empty;

        _issueCts?.Dispose();
        // The new source is captured in a local, so this run's lambda keeps its own token after
        // `_issueCts` is replaced.
        var cts = new CancellationTokenSource();
        _issueCts = cts;
        _issueState = new IssueState(IssueStateKind.Running, IssueStep.Key, null, null, null, false, null);
        Render();
        // The task is not awaited. `RunIssueAsync` catches failures itself and posts the final
        // state.
        RunIssueAsync(() => _flow.StartAsync(
            token.Serial, pin, requested, label, Profile, ProfileCertificates(), OrgName, Progress, cts.Token,
            (_, ct) => AskSupersedeAsync(ct)));
    }

    private async Task<bool> AskSupersedeAsync(CancellationToken ct)
    {
        // `RunContinuationsAsynchronously` keeps the flow's continuation from running inside the
        // command that completes this source. Cancelling `ct` ends the wait with an exception
        // instead of an answer.
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _supersedeAnswer = answer;
        return await answer.Task.WaitAsync(ct).ConfigureAwait(false);
    }

    [RelayCommand]
    private void ContinueSupersede() => _supersedeAnswer?.TrySetResult(true);

    [RelayCommand]
    private void ResumeWrite()
    {
        EidTokenInfo? token = SheetToken;
        TokenPendingIssuance? pending = token is null ? null : _records.Pending(token.Serial, _now());
        if (token is null || pending is null)
            return;
        (int min, int max) = PinRange(token);
        // Same PIN checks as a fresh issue. Scope is not checked, since the issuer comes from the
        // pending record.
        if (PinLocked(token) || !ValidDigits(IssuePin, (min, max)))
            return;
        string pin = IssuePin;
        IssuePin = string.Empty;
        _issuingFor = pending.Issuer;
        _issueState = new IssueState(IssueStateKind.Running, IssueStep.Write, null, null, null, false, null);
        Render();
        RunIssueAsync(() => _flow.ResumeWriteAsync(
            pending, token.Serial, pin, Profile, ProfileCertificates(), OrgName, Progress));
    }

    [RelayCommand]
    private void CancelIssue() => _issueCts?.Cancel();

    private string? OrgName(string etsi) => _representable.FirstOrDefault(o => o.Etsi == etsi)?.Name;

    /// <summary>
    /// Progress may arrive off the UI thread, so state is written only inside the posted callback.
    /// </summary>
    private void Progress(IssueState state) => _ui.Post(() => { _issueState = state; Render(); });

    private async Task RunIssueAsync(Func<Task<IssueState>> run)
    {
        IssueState final;
        // Any exception except `OutOfMemoryException` becomes a Failed state at the step last
        // reported. Out of memory propagates.
        try { final = await run().ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            final = new IssueState(IssueStateKind.Failed, _issueState.Step, null, null, ex, false, null);
        }
        _ui.Post(() =>
        {
            _issueState = final;
            if (final.Kind == IssueStateKind.Done)
            {
                _renewRequested = false;
                // A finished issue clears the renew request and reloads person extras.
                LoadPersonExtras();
            }
            Render();
        });
        // Tokens are refreshed after every outcome, success or failure.
        await RefreshTokensAsync().ConfigureAwait(false);
    }
}
