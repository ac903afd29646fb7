/*
 * Holds the size and name limits, error code strings and file-name cleanup used for PDF signing,
 * plus the request record that carries a PDF with its signing options.
 */
namespace velsaRa.Application.Abstractions;

using System.Text;
using velsaRa.Domain.Pades;

public static class PdfSigning
{
    public const long MaxPdfBytes = 10_223_616;

    public const int MaxFileNameLength = 120;

    public const string SignerCertChanged = "signer_cert_changed";
    public const string ClaimedRoleUnavailable = "claimed_role_unavailable";
    public const string NoSigningCert = "no_signing_cert";
    public const string ClientOutdated = "pdf_client_outdated";

    /// <summary>
    /// Appends a fixed suffix to the organisation name with no separator. A null name gives just
    /// the suffix, since string concatenation treats null as empty.
    /// </summary>
    public static string OnBehalfReason(string orgName) => orgName + "-ийг төлөөлж";

    /// <summary>
    /// Normalising to composed form first makes composed and decomposed spellings of the same name
    /// sanitize to the same string.
    /// </summary>
    public static string PageFileName(string? fileName) => SanitizeFileName((fileName ?? string.Empty).Normalize(NormalizationForm.FormC));

    public static string SanitizeFileName(string? fileName)
    {
        string safe = new((fileName ?? string.Empty).Where(c => !char.IsControl(c)).ToArray());
        safe = safe.Trim();
        // Trimming happens before truncation, so a cut name can still end in whitespace. If the
        // cut leaves a lone high surrogate at the end, it is dropped, so a 121-unit name whose
        // 120th unit is a high surrogate comes out 119 units long.
        if (safe.Length > MaxFileNameLength)
        {
            safe = safe[..MaxFileNameLength];
            if (char.IsHighSurrogate(safe[^1])) safe = safe[..^1];
        }
        return safe.Length == 0 ? "document.pdf" : safe;
    }
}

public sealed record TokenPdfSignRequest(
    byte[] Pdf,
    string FileName,
    string? OrgName = null,
    string? ClaimedRole = null,
    string Lang = "mn",
    PadesAppearance? Stamp = null,
    bool VerifyPageFirst = false);
