using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace velsaRa.Infrastructure.Pades;

/// <summary>
/// Signs a PDF on a connected token. It finds the signing certificate and its private key, prepares the
/// `/ByteRange` dtbs locally through <see cref="IEidPades"/>, signs that one hash on the chip and then finishes
/// the signature. The session must already be unlocked. When an organisation name is given, the signature is made
/// on its behalf with the claimed role.
/// </summary>
public sealed class TokenPdfSigner : ITokenPdfSigner
{
    private readonly IEidPades _pades;
    private readonly ILogger<TokenPdfSigner> _logger;

    public TokenPdfSigner(IEidPades pades, ILogger<TokenPdfSigner>? logger = null)
    {
        _pades = pades;
        _logger = logger ?? NullLogger<TokenPdfSigner>.Instance;
    }

    /// <inheritdoc />
    public async Task<Result<PadesCompleted>> SignAsync(ITokenSession session, TokenPdfSignRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(request);
        // An organisation name that is only whitespace counts as absent, so the signature is then
        // personal and no role is needed.
        var onBehalf = !string.IsNullOrWhiteSpace(request.OrgName);
        // Signing on behalf without a role is refused before the token is touched, so no
        // PIN-unlocked signature is spent on a request that cannot complete.
        if (onBehalf && string.IsNullOrWhiteSpace(request.ClaimedRole))
        {
            return Result<PadesCompleted>.Failure(ApiError.Forbidden("claimed_role_unavailable"));
        }

        var keyPick = await FindSigningKeyAsync(session, ct).ConfigureAwait(false);
        if (keyPick.IsFailure)
        {
            return Failed("find-key", keyPick.Error);
        }
        var (keyId, certDer, isEc, ownerName) = keyPick.Value;

        var prepared = PdfStamp.Prepare(_pades, request.Pdf, new PadesPrepareOptions(
            certDer,
            PdfSigning.PageFileName(request.FileName),
            ownerName,
            Reason: onBehalf ? PdfSigning.OnBehalfReason(request.OrgName!.Trim()) : null,
            ClaimedRole: onBehalf ? request.ClaimedRole : null,
            Lang: request.Lang,
            VerifyPagePosition: request.VerifyPageFirst ? "first" : null),
            request.Stamp);
        if (prepared.IsFailure)
        {
            return Failed("prepare", prepared.Error);
        }

        // Only the locally prepared dtbs goes to the chip. It is already a SHA-256 digest, so EC
        // keys sign it as pre-hashed and RSA keys wrap it in PKCS#1 v1.5.
        var raw = await session.SignAsync(
            keyId,
            prepared.Value.Dtbs,
            isEc ? SigningAlg.PreHashed : SigningAlg.RsaPkcs1Sha256,
            ct).ConfigureAwait(false);
        if (raw.IsFailure)
        {
            return Failed("token-sign", raw.Error);
        }

        var completed = await _pades.CompleteAsync(prepared.Value.State, raw.Value, ct).ConfigureAwait(false);
        // The placement comes from the prepare step, so it is copied onto the completed result,
        // which would otherwise lack it.
        return completed.IsSuccess ? Result<PadesCompleted>.Success(completed.Value with { Placement = prepared.Value.Placement }) : Failed("complete", completed.Error);
    }

    private Result<PadesCompleted> Failed(string step, ApiError error)
    {
        // The error code is logged under the Kind placeholder and the message under Code; the
        // names are positional and do not line up.
        _logger.LogWarning("Token PDF signing failed at {Step}: {Kind} {Code} {Detail}",
            step, error.Code, error.Message, error.Detail);
        return Result<PadesCompleted>.Failure(error);
    }

    /// <summary>
    /// First certificate with the non-repudiation key usage that has a signing private key with the same CKA_ID
    /// (or the token's only signing key). The certificate's simple name is the signer's name.
    /// </summary>
    private static async Task<Result<(string KeyId, byte[] CertDer, bool IsEc, string OwnerName)>> FindSigningKeyAsync(
        ITokenSession session, CancellationToken ct)
    {
        var objects = await session.ListObjectsAsync(ct).ConfigureAwait(false);
        if (objects.IsFailure)
        {
            return Result<(string, byte[], bool, string)>.Failure(objects.Error);
        }
        // Only private keys that may sign are candidates; certificates are then matched to them by
        // CKA_ID.
        var keys = objects.Value.Where(o => o.Kind == TokenObjectKind.PrivateKey && o.CanSign).ToList();
        foreach (var certObj in objects.Value.Where(o => o.Kind == TokenObjectKind.Certificate))
        {
            var der = await session.ReadCertificateAsync(certObj.Id, ct).ConfigureAwait(false);
            if (der.IsFailure)
            {
                // An unreadable certificate is skipped rather than failing the search, so a later
                // certificate can still match.
                continue;
            }
            using var cert = TryLoad(der.Value);
            if (cert is null || !IsSigningCert(cert))
            {
                continue;
            }
            // The id match ignores case; with no match, a token holding exactly one signing key
            // pairs it with any signing certificate.
            var key = keys.FirstOrDefault(k => string.Equals(k.Id, certObj.Id, StringComparison.OrdinalIgnoreCase))
                      ?? (keys.Count == 1 ? keys[0] : null);
            if (key is null)
            {
                continue;
            }
            // The key is read only to detect EC and is disposed at once.
            using var ecdsa = cert.GetECDsaPublicKey();
            return Result<(string, byte[], bool, string)>.Success(
                (key.Id, der.Value, ecdsa is not null, cert.GetNameInfo(X509NameType.SimpleName, false)));
        }
        // Also returned when the token has certificates but none with non-repudiation paired to a
        // signing key.
        return Result<(string, byte[], bool, string)>.Failure(ApiError.NotFound("no_signing_cert"));
    }

    private static bool IsSigningCert(X509Certificate2 cert)
        => cert.Extensions.OfType<X509KeyUsageExtension>().Any(ku =>
            (ku.KeyUsages & X509KeyUsageFlags.NonRepudiation) != 0);

    private static X509Certificate2? TryLoad(byte[] der)
    {
        try
        {
            return new X509Certificate2(der);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
