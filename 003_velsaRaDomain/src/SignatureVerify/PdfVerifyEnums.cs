/*
 * Turns the verifier's raw indication string and problem codes into typed verdicts and certificate
 * statuses, and turns those enums back into lowercase string codes. VerifyVerdicts parses the
 * indication of a PdfVerifySignature. VerifyCertStatuses.Of reads the signature's Problems,
 * ChainTrusted and Certificate and tests them in a fixed priority order. The System.Linq import
 * supplies the Contains calls on the problems list.
 */
using System.Linq;

namespace velsaRa.Domain.SignatureVerify;

/// <summary>
/// <see cref="PdfVerifySignature.Indication"/>-ийг төрөлжүүлсэн.
/// </summary>
public enum VerifyVerdict
{
    /// <summary>Гарын үсэг хүчинтэй, баримт өөрчлөгдөөгүй.</summary>
    Valid,
    /// <summary>Гарын үсэг буруу — баримт хаагдсан хойно өөрчлөгдсөн, эсвэл гарын үсэг өөрөө эвдэрсэн.</summary>
    Invalid,
    /// <summary>Шалгаж чадсангүй.</summary>
    Indeterminate,
}

/// <summary>
/// Гарын үсгийн сертификатын төлөв.
/// </summary>
public enum VerifyCertStatus
{
    /// <summary>Сертификат хүчин төгөлдөр.</summary>
    Good,
    /// <summary>Гарын үсэг зурсны дараа сертификат цуцлагдсан.</summary>
    RevokedAfterSigning,
    /// <summary>Сертификатын хугацаа дууссан.</summary>
    Expired,
    /// <summary>Сертификат цуцлагдсан.</summary>
    Revoked,
    /// <summary>Сертификатын хугацаа эхлээгүй байна.</summary>
    NotYetValid,
    /// <summary>Сертификатын гинж итгэмжлэгдээгүй.</summary>
    Untrusted,
    /// <summary>Сертификатын төлөв тодорхойгүй.</summary>
    Unknown,
}

public static class VerifyVerdicts
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "Valid", "indeterminate", null or any other text
    /// all fall through to Indeterminate.
    /// </summary>
    public static VerifyVerdict Parse(string raw) => raw switch
    {
        "valid" => VerifyVerdict.Valid,
        "invalid" => VerifyVerdict.Invalid,
        _ => VerifyVerdict.Indeterminate,
    };

    /// <summary>
    /// Every value round-trips through Parse: "indeterminate" is not matched by Parse but still
    /// lands on Indeterminate through the default arm.
    /// </summary>
    public static string Code(this VerifyVerdict v) => v switch
    {
        VerifyVerdict.Valid => "valid",
        VerifyVerdict.Invalid => "invalid",
        _ => "indeterminate",
    };
}

public static class VerifyCertStatuses
{
    /// <summary>
    /// The order of the checks sets precedence. For example, problems ["untrusted_chain",
    /// "expired"] give Expired, because revoked, expired and not-yet-valid are tested before chain
    /// trust.
    /// </summary>
    public static VerifyCertStatus Of(PdfVerifySignature signature)
    {
        // Without a certificate the problems list is never read.
        if (signature.Certificate == null)
        {
            return VerifyCertStatus.Unknown;
        }

        var problems = signature.Problems;
        if (problems.Contains("revoked"))
        {
            return VerifyCertStatus.Revoked;
        }
        if (problems.Contains("expired"))
        {
            return VerifyCertStatus.Expired;
        }
        if (problems.Contains("not_yet_valid"))
        {
            return VerifyCertStatus.NotYetValid;
        }
        // A false ChainTrusted flag gives Untrusted even when no matching problem code is present.
        if (problems.Contains("untrusted_chain") || !signature.ChainTrusted)
        {
            return VerifyCertStatus.Untrusted;
        }
        // This case is reached only when the chain is trusted and none of the harder problems
        // above apply.
        if (problems.Contains("revoked_after_signing"))
        {
            return VerifyCertStatus.RevokedAfterSigning;
        }
        if (problems.Contains("revocation_unavailable"))
        {
            return VerifyCertStatus.Unknown;
        }
        // Good requires a revocation status of exactly "good". A null Revocation makes the
        // comparison null != "good", which gives Unknown.
        if (signature.Certificate.Revocation?.Status != "good")
        {
            return VerifyCertStatus.Unknown;
        }

        return VerifyCertStatus.Good;
    }

    /// <summary>
    /// These codes match the problem strings, except that Untrusted becomes "untrusted" rather than
    /// "untrusted_chain".
    /// </summary>
    public static string Code(this VerifyCertStatus c) => c switch
    {
        VerifyCertStatus.Good => "good",
        VerifyCertStatus.Revoked => "revoked",
        VerifyCertStatus.RevokedAfterSigning => "revoked_after_signing",
        VerifyCertStatus.Expired => "expired",
        VerifyCertStatus.NotYetValid => "not_yet_valid",
        VerifyCertStatus.Untrusted => "untrusted",
        _ => "unknown",
    };
}
