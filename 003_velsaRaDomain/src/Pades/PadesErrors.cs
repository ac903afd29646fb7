/*
 * Holds the machine-readable error codes for PDF signing as string constants, and decides which of
 * them may be retried. IsTransient returns true only for TsaUnavailable and LtvUnavailable, so
 * callers can retry those and treat every other code as final.
 */
namespace velsaRa.Domain.Pades;

/// <summary>Машинд уншигдах алдааны кодууд.</summary>
public static class PadesErrors
{
    public const string PdfInvalid             = "PDF_INVALID";
    public const string PdfEncrypted           = "PDF_ENCRYPTED";
    public const string PdfLocked              = "PDF_LOCKED";
    public const string PdfTooLarge            = "PDF_TOO_LARGE";
    public const string SignatureInvalid       = "SIGNATURE_INVALID";
    /// <summary>
    /// This is one of the two codes IsTransient treats as retryable. The match is on the exact
    /// string value, so each code's value must stay distinct.
    /// </summary>
    public const string TsaUnavailable         = "TSA_UNAVAILABLE";
    public const string LtvUnavailable         = "LTV_UNAVAILABLE";
    public const string SelfValidationFailed   = "SELF_VALIDATION_FAILED";
    public const string PlaceholderOverflow    = "PLACEHOLDER_OVERFLOW";
    public const string StateInvalid           = "STATE_INVALID";
    public const string PdfTooManySignatures   = "PDF_TOO_MANY_SIGNATURES";
    public const string PdfPriorSignatureInvalid = "PDF_PRIOR_SIGNATURE_INVALID";
    public const string PdfForeignSignature    = "PDF_FOREIGN_SIGNATURE";
    public const string SignerInvalid          = "SIGNER_INVALID";
    public const string RequestInvalid         = "REQUEST_INVALID";
    /// <summary>
    /// IsTransient does not match this code, so it is reported as not retryable.
    /// </summary>
    public const string Internal               = "INTERNAL";
    public const string CertificateRevoked     = "CERTIFICATE_REVOKED";

    /// <summary>Давтан оролдож болох алдаа (TSA/LTV түр алдаа).</summary>
    public static bool IsTransient(string code) =>
        code is TsaUnavailable or LtvUnavailable;
}
