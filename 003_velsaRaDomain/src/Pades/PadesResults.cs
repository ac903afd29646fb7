namespace velsaRa.Domain.Pades;

/// <summary>Гарын үсгийн харагдах байрлал (хуудас, координат, хэмжээ, төлөв).</summary>
public sealed record PadesPlacement(int Page, double X, double Y, double Width, double Height, PadesPlacementStatus Status);

/// <summary>Гарын үсэг зурах 1-р үе: зурах өгөгдөл, digest ба төлөв.</summary>
public sealed record PadesPrepared(byte[] Dtbs, byte[] Digest, byte[] State, string DocId, PadesPlacement? Placement = null);

/// <summary>Гарын үсэг зурах 2-р үе: гарын үсэгтэй PDF.</summary>
public sealed record PadesCompleted(
    byte[] Pdf,
    string DocId,
    byte[] Cms,
    string OutSha256,
    string InSha256,
    bool HasPage,
    string PageSha256,
    int RevIndex,
    IReadOnlyList<string> PriorCmsSha256,
    string SigRevSha256)
{
    /// <summary>
    /// Optional and settable only at construction, so the nine hash and signature fields stay
    /// positional while placement can be left unset when no visible signature is drawn.
    /// </summary>
    public PadesPlacement? Placement { get; init; }
}
