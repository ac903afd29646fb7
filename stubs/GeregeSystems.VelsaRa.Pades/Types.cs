// Stand-in for the maker's PAdES SDK (GeregeSystems.VelsaRa.Pades, not on NuGet): the option,
// result and error types RealEidPades reads, with only the members it uses.
namespace GeregeSystems.VelsaRa.Pades;

public sealed class PrepareOptions
{
    public byte[] SignerCert { get; init; } = [];
    public IReadOnlyList<byte[]>? Chain { get; init; }
    public string? SignerName { get; init; }
    public string? Reason { get; init; }
    public string? ClaimedRole { get; init; }
    public DateTimeOffset? SigningTime { get; init; }
    public string? DocId { get; init; }
    public bool VerifyPage { get; init; }
    public string FileName { get; init; } = "";
    public string Lang { get; init; } = "mn";
    public Appearance? Appearance { get; init; }
    public string? VerifyPagePosition { get; init; }
}

public sealed class Appearance
{
    public int Page { get; init; }
    public double X { get; init; }
    public double Y { get; init; }
    public double Width { get; init; }
    public double Height { get; init; }
    public bool Exact { get; init; }
}

public enum PlacementStatus { Placed, Uncertain, Clamped, Custom }

public sealed class Placement
{
    public int Page { get; init; }
    public double X { get; init; }
    public double Y { get; init; }
    public double Width { get; init; }
    public double Height { get; init; }
    public PlacementStatus Status { get; init; }
}

public sealed class PlacementSuggestion
{
    public int Page { get; init; }
    public double X { get; init; }
    public double Y { get; init; }
    public double Width { get; init; }
    public double Height { get; init; }
    public PlacementStatus Status { get; init; }
    public double PageWidth { get; init; }
    public double PageHeight { get; init; }
    public int PageCount { get; init; }
}

public sealed class PreparedDocument
{
    public byte[] Dtbs { get; init; } = [];
    public byte[] Digest { get; init; } = [];
    public byte[] State { get; init; } = [];
    public string DocId { get; init; } = "";
    public Placement? Placement { get; init; }
}

public sealed class CompleteOptions
{
    /// <summary>Client for revocation look-ups; the stand-in makes none.</summary>
    public HttpClient? HttpClient { get; init; }
}

public sealed class Completed
{
    public byte[] Pdf { get; init; } = [];
    public string DocId { get; init; } = "";
    public byte[] Cms { get; init; } = [];
    public string OutSha256 { get; init; } = "";
    public string InSha256 { get; init; } = "";
    public bool HasPage { get; init; }
    public string? PageSha256 { get; init; }
    public int RevIndex { get; init; }
    public IReadOnlyList<string> PriorCmsSha256 { get; init; } = [];
    public string SigRevSha256 { get; init; } = "";
}

public enum EidPadesErrorCode
{
    PdfInvalid, RequestInvalid, CertInvalid, SignatureInvalid, StateInvalid, CmsInvalid,
    CertRevokedOrStale, RevocationUnavailable, OutputNotFinalized, Internal,
}

public sealed class EidPadesException : Exception
{
    public EidPadesException(EidPadesErrorCode code, string rawCode, string message, Exception? inner = null)
        : base(message, inner)
    {
        Code = code;
        RawCode = rawCode;
    }

    public EidPadesErrorCode Code { get; }
    public string RawCode { get; }
}

/// <summary>Cause of a CertRevokedOrStale failure when the signer certificate is revoked.</summary>
public sealed class CertificateRevokedException(string message) : Exception(message);
