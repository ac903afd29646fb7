/*
 * Signs nothing; it stands in for the PAdES core with a two-step flow. Prepare checks the input.
 * It hashes a prefix, the PDF, the signer certificate, a fresh document id and the claimed role
 * into a 32-byte dtbs, and packs the PDF, certificate, dtbs, id and VerifyPage flag into JSON
 * state. The caller signs dtbs elsewhere and hands that state and the signature to CompleteAsync.
 * CompleteAsync reads the state back, checks the signature with the certificate's ECDSA or RSA
 * key, and returns the PDF with a marker and SHA-256 hex digests. SuggestPlacement stands alone
 * and checks a box against one fixed A4-sized page.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using Microsoft.Extensions.Logging;

namespace velsaRa.Infrastructure.Pades;

/// <summary>
/// Dev/test implementation of <see cref="IEidPades"/>. It does NOT sign PDFs: it only checks the
/// PDF header, verifies the signature against the certificate and appends an "unsigned" marker.
/// </summary>
public sealed class MockEidPades : IEidPades
{
    /// <summary>
    /// Hashed first into every dtbs, so the digest depends on this prefix as well as on the PDF and
    /// certificate.
    /// </summary>
    private static readonly byte[] Domain = "eid-pades-mock\0"u8.ToArray();
    /// <summary>
    /// Added after the original bytes in CompleteAsync; it ends with %%EOF, so the output still
    /// ends in an end-of-file line.
    /// </summary>
    private static readonly byte[] Marker = "\n%eID-PAdES-MOCK: not signed\n%%EOF\n"u8.ToArray();

    private readonly ILogger<MockEidPades> _logger;

    public MockEidPades(ILogger<MockEidPades> logger) => _logger = logger;

    /// <summary>Page width in points used for mock placement.</summary>
    public const double PageWidth = 595;

    /// <summary>Page height in points used for mock placement.</summary>
    public const double PageHeight = 842;

    public Result<PadesPrepared> Prepare(byte[] pdf, PadesPrepareOptions options)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        ArgumentNullException.ThrowIfNull(options);

        if (pdf.Length > PdfSigning.MaxPdfBytes)
            return Result<PadesPrepared>.Failure(ApiError.BadRequest(PadesErrors.PdfTooLarge));
        // The length test comes first because AsSpan(0, 5) throws on arrays shorter than five
        // bytes.
        if (pdf.Length < 5 || !pdf.AsSpan(0, 5).SequenceEqual("%PDF-"u8))
            return Result<PadesPrepared>.Failure(ApiError.BadRequest(PadesErrors.PdfInvalid));
        if (options.SignerCert is not { Length: > 0 })
            return Result<PadesPrepared>.Failure(ApiError.BadRequest(PadesErrors.StateInvalid));
        // The file name is checked only when VerifyPage is set. A name that is not already in Form
        // C fails and is not normalized.
        if (options.VerifyPage &&
            (string.IsNullOrWhiteSpace(options.FileName) || options.FileName!.Length > PdfSigning.MaxFileNameLength ||
             !options.FileName.IsNormalized(NormalizationForm.FormC)))
            return Result<PadesPrepared>.Failure(ApiError.BadRequest(PadesErrors.PdfInvalid, "fileName"));

        // A new GUID on each call, so two Prepare calls on the same PDF give different dtbs
        // values.
        var docId = Guid.NewGuid().ToString("D");
        var pdfHash = SHA256.HashData(pdf);
        var buf = new List<byte>();
        buf.AddRange(Domain);
        buf.AddRange(pdfHash);
        buf.AddRange(SHA256.HashData(options.SignerCert));
        // The NUL byte separates the id from the role. A null role hashes the same as an empty
        // one.
        buf.AddRange(Encoding.UTF8.GetBytes(docId + "\0" + (options.ClaimedRole ?? string.Empty)));
        // dtbs = SHA-256(prefix ‖ SHA-256(pdf) ‖ SHA-256(cert) ‖ UTF-8(docId NUL role)), always 32
        // bytes, which CompleteAsync checks.
        var dtbs = SHA256.HashData(buf.ToArray());

        // The whole PDF and certificate go into the state, so its size grows with the PDF.
        var state = JsonSerializer.SerializeToUtf8Bytes(
            new MockState(pdf, options.SignerCert, dtbs, docId, options.VerifyPage));

        // Page is raised to at least 1 (0 becomes 1). The box coordinates are not checked here.
        var placement = options.Appearance is { } a
            ? new PadesPlacement(Math.Max(a.Page, 1), a.X, a.Y, a.Width, a.Height, PadesPlacementStatus.Custom)
            : null;
        return Result<PadesPrepared>.Success(new PadesPrepared(dtbs, pdfHash, state, docId, placement));
    }

    public Result<PadesSuggestion> SuggestPlacement(byte[] pdf, PadesAppearance appearance)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        ArgumentNullException.ThrowIfNull(appearance);
        if (pdf.Length < 5 || !pdf.AsSpan(0, 5).SequenceEqual("%PDF-"u8))
            return Result<PadesSuggestion>.Failure(ApiError.BadRequest(PadesErrors.PdfInvalid));
        var a = appearance;
        // Page values of 1 or below are accepted and reported as page 1. The box must fit 595×842,
        // so X 500 with Width 100 gives 600 and fails.
        if (a.Page > 1 || a.X < 0 || a.Y < 0 || a.Width <= 0 || a.Height <= 0 ||
            a.X + a.Width > PageWidth || a.Y + a.Height > PageHeight)
            return Result<PadesSuggestion>.Failure(ApiError.BadRequest(PadesErrors.RequestInvalid));
        return Result<PadesSuggestion>.Success(new PadesSuggestion(
            new PadesPlacement(1, a.X, a.Y, a.Width, a.Height, PadesPlacementStatus.Custom),
            PageWidth, PageHeight, 1));
    }

    public Task<Result<PadesCompleted>> CompleteAsync(
        byte[] state, byte[] signature, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(signature);
        MockState? s;
        // Malformed JSON is turned into a state error instead of escaping as an exception.
        try { s = JsonSerializer.Deserialize<MockState>(state); }
        catch (JsonException) { s = null; }
        if (s is not { Pdf: not null, Cert: not null, Dtbs.Length: 32, DocId.Length: > 0 })
            return Task.FromResult(Result<PadesCompleted>.Failure(ApiError.BadRequest(PadesErrors.StateInvalid)));

        // The signature is checked against the dtbs stored in the state, not against a digest
        // recomputed from the PDF.
        if (!Verifies(s.Cert, s.Dtbs, signature))
            return Task.FromResult(Result<PadesCompleted>.Failure(ApiError.BadRequest(PadesErrors.SignatureInvalid)));

        _logger.LogWarning("PAdES core is the mock: the produced PDF is not signed");

        byte[] pdf = [.. s.Pdf, .. Marker];
        byte[] cms = [.. "MOCK-CMS"u8, .. signature];
        // The same output digest also serves as SigRevSha256. RevIndex is fixed at 1 with no prior
        // CMS.
        var outSha = Hex(SHA256.HashData(pdf));
        return Task.FromResult(Result<PadesCompleted>.Success(new PadesCompleted(
            Pdf: pdf,
            DocId: s.DocId,
            Cms: cms,
            OutSha256: outSha,
            InSha256: Hex(SHA256.HashData(s.Pdf)),
            HasPage: s.VerifyPage,
            PageSha256: s.VerifyPage ? Hex(SHA256.HashData(Encoding.UTF8.GetBytes(s.DocId))) : null,
            RevIndex: 1,
            PriorCmsSha256: Array.Empty<string>(),
            SigRevSha256: outSha)));
    }

    private static bool Verifies(byte[] certDer, byte[] dtbs, byte[] signature)
    {
        try
        {
            using var cert = new X509Certificate2(certDer);
            using var ecdsa = cert.GetECDsaPublicKey();
            if (ecdsa is not null)
            {
                // Fixed-field r‖s is twice the key size in bytes. For P-256, 256 bits gives 32
                // bytes, so a 64-byte signature is read as IEEE P1363 and any other length as DER.
                var format = signature.Length == 2 * ((ecdsa.KeySize + 7) / 8)
                    ? DSASignatureFormat.IeeeP1363FixedFieldConcatenation
                    : DSASignatureFormat.Rfc3279DerSequence;
                return ecdsa.VerifyHash(dtbs, signature, format);
            }
            using var rsa = cert.GetRSAPublicKey();
            // dtbs is already a SHA-256 digest, so VerifyHash is used with PKCS#1 v1.5. A
            // certificate with neither key type gives false, and so does a CryptographicException.
            return rsa is not null && rsa.VerifyHash(dtbs, signature, HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);
        }
        catch (CryptographicException) { return false; }
    }

    /// <summary>
    /// Lowercase hex, e.g. bytes {0xAB, 0x01} give "ab01".
    /// </summary>
    private static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

    /// <summary>
    /// The property names are the JSON keys of the state, so renaming one makes earlier state fail
    /// to deserialize.
    /// </summary>
    private sealed record MockState(byte[] Pdf, byte[] Cert, byte[] Dtbs, string DocId, bool VerifyPage);
}
