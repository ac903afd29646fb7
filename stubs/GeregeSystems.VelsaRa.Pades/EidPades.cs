// Stand-in for the maker's PAdES SDK (GeregeSystems.VelsaRa.Pades, not on NuGet): only the members
// RealEidPades calls. It does not build a real PAdES signature: Prepare hands out a SHA-256 digest
// of the PDF and appearance as the value to sign, CompleteAsync checks the signature against the
// signer certificate and appends an incremental marker (with the registry link when a verification
// page is asked for) to the PDF.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace GeregeSystems.VelsaRa.Pades;

public static class EidPades
{
    /// <summary>A4 page in points; the stand-in reads no page geometry from the PDF.</summary>
    private const double PageWidth = 595, PageHeight = 842;
    private const string MarkerHead = "\n%velsaRa-PAdES-stand-in cms=";

    public static PreparedDocument Prepare(byte[] pdf, PrepareOptions options)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        ArgumentNullException.ThrowIfNull(options);
        if (!IsPdf(pdf)) throw new EidPadesException(EidPadesErrorCode.PdfInvalid, "PDF_INVALID", "not a PDF");
        using (var cert = options.SignerCert is { Length: > 0 } ? Load(options.SignerCert) : null)
        {
            if (cert is null) throw new EidPadesException(EidPadesErrorCode.CertInvalid, "CERT_INVALID", "signer certificate unreadable");
        }

        var placement = options.Appearance is { } a ? Place(a, PageCount(pdf)) : null;
        var docId = options.DocId ?? Guid.NewGuid().ToString("D");
        var appearance = placement is null ? "" : $"{placement.Page};{placement.X};{placement.Y};{placement.Width};{placement.Height}";
        var digest = SHA256.HashData(pdf);
        // The value to sign binds the PDF, the appearance, the signer, the id and the role.
        var dtbs = SHA256.HashData([.. digest, .. Encoding.UTF8.GetBytes(appearance + "\0" + docId + "\0" + options.ClaimedRole),
            .. SHA256.HashData(options.SignerCert)]);
        var state = JsonSerializer.SerializeToUtf8Bytes(new State(pdf, options.SignerCert, dtbs, docId, options.VerifyPage));
        return new PreparedDocument { Dtbs = dtbs, Digest = digest, State = state, DocId = docId, Placement = placement };
    }

    public static PlacementSuggestion SuggestPlacement(byte[] pdf, Appearance appearance)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        ArgumentNullException.ThrowIfNull(appearance);
        if (!IsPdf(pdf)) throw new EidPadesException(EidPadesErrorCode.PdfInvalid, "PDF_INVALID", "not a PDF");
        var count = PageCount(pdf);
        if (appearance.Width <= 0 || appearance.Height <= 0 || appearance.Width > PageWidth || appearance.Height > PageHeight)
            throw new EidPadesException(EidPadesErrorCode.RequestInvalid, "REQUEST_INVALID", "box does not fit a page");
        var p = Place(appearance, count);
        return new PlacementSuggestion
        {
            Page = p.Page, X = p.X, Y = p.Y, Width = p.Width, Height = p.Height, Status = p.Status,
            PageWidth = PageWidth, PageHeight = PageHeight, PageCount = count,
        };
    }

    public static Task<Completed> CompleteAsync(byte[] state, byte[] signature, CompleteOptions options, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(signature);
        ct.ThrowIfCancellationRequested();
        State? s;
        try { s = JsonSerializer.Deserialize<State>(state); }
        catch (JsonException) { s = null; }
        if (s is not { Pdf: not null, Cert: not null, Dtbs.Length: 32, DocId.Length: > 0 })
            throw new EidPadesException(EidPadesErrorCode.StateInvalid, "STATE_INVALID", "state unreadable");
        if (!Verifies(s.Cert, s.Dtbs, signature))
            throw new EidPadesException(EidPadesErrorCode.SignatureInvalid, "SIGNATURE_INVALID", "signature does not match the signer certificate");

        byte[] cms = [.. s.Cert, .. signature];
        var cmsSha = Hex(SHA256.HashData(cms));
        // Earlier stand-in revisions are found by their markers.
        var prior = Regex.Matches(Encoding.Latin1.GetString(s.Pdf), Regex.Escape(MarkerHead) + "([0-9a-f]{64})")
            .Select(m => m.Groups[1].Value).ToList();
        // With a verification page, the registry link to the document stands in for the page.
        var page = s.VerifyPage ? "\n% https://ca.velsara.mn/verify/" + s.DocId : "";
        byte[] pdf = [.. s.Pdf, .. Encoding.ASCII.GetBytes(MarkerHead + cmsSha + page + "\n%%EOF\n")];
        var outSha = Hex(SHA256.HashData(pdf));
        return Task.FromResult(new Completed
        {
            Pdf = pdf, DocId = s.DocId, Cms = cms, OutSha256 = outSha, InSha256 = Hex(SHA256.HashData(s.Pdf)),
            HasPage = s.VerifyPage, PageSha256 = s.VerifyPage ? Hex(SHA256.HashData(Encoding.UTF8.GetBytes(s.DocId))) : null,
            RevIndex = prior.Count + 1, PriorCmsSha256 = prior, SigRevSha256 = outSha,
        });
    }

    private static bool IsPdf(byte[] pdf) => pdf.Length >= 5 && pdf.AsSpan(0, 5).SequenceEqual("%PDF-"u8);

    /// <summary>Counts page objects ("/Type /Page", not "/Pages"); at least one.</summary>
    private static int PageCount(byte[] pdf) =>
        Math.Max(1, Regex.Matches(Encoding.Latin1.GetString(pdf), @"/Type\s*/Page(?![a-zA-Z])").Count);

    /// <summary>Page 0 or below means the last page; a box outside the page is pulled inside it.</summary>
    private static Placement Place(Appearance a, int pageCount)
    {
        var page = a.Page <= 0 || a.Page > pageCount ? pageCount : a.Page;
        var width = Math.Min(a.Width, PageWidth);
        var height = Math.Min(a.Height, PageHeight);
        var x = Math.Clamp(a.X, 0, PageWidth - width);
        var y = Math.Clamp(a.Y, 0, PageHeight - height);
        var moved = x != a.X || y != a.Y || width != a.Width || height != a.Height;
        var status = moved ? PlacementStatus.Clamped : a.Exact ? PlacementStatus.Custom : PlacementStatus.Placed;
        return new Placement { Page = page, X = x, Y = y, Width = width, Height = height, Status = status };
    }

    private static X509Certificate2? Load(byte[] der)
    {
        try { return X509CertificateLoader.LoadCertificate(der); }
        catch (CryptographicException) { return null; }
    }

    private static bool Verifies(byte[] certDer, byte[] dtbs, byte[] signature)
    {
        using var cert = Load(certDer);
        if (cert is null) return false;
        try
        {
            using var ecdsa = cert.GetECDsaPublicKey();
            if (ecdsa is not null)
            {
                var format = signature.Length == 2 * ((ecdsa.KeySize + 7) / 8)
                    ? DSASignatureFormat.IeeeP1363FixedFieldConcatenation
                    : DSASignatureFormat.Rfc3279DerSequence;
                return ecdsa.VerifyHash(dtbs, signature, format);
            }
            using var rsa = cert.GetRSAPublicKey();
            return rsa is not null && rsa.VerifyHash(dtbs, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (CryptographicException) { return false; }
    }

    private static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

    private sealed record State(byte[] Pdf, byte[] Cert, byte[] Dtbs, string DocId, bool VerifyPage);
}
