namespace velsaRa.Domain.Pades;

/// <summary>Where the visible signature field goes.</summary>
public sealed record PadesAppearance(
    int    Page,
    double X,
    double Y,
    double Width,
    double Height,
    bool   Exact = false);

/// <summary>
/// A suggested field placement together with the page size and the
/// document's page count.
/// </summary>
public sealed record PadesSuggestion(
    PadesPlacement Placement,
    double         PageWidth,
    double         PageHeight,
    int            PageCount);
