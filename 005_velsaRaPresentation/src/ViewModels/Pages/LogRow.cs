namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// One audit-log row in the Activity page. Scalar fields only so XAML
/// bindings don't repeat enum-lookup logic per cell. Matches the TSX
/// handoff's ActivityLogPage row shape (glyph + kind + what + who +
/// ref + result + time), minus the grid layout which lives in XAML.
/// </summary>
public sealed record LogRow(
    string Id,
    string RawKind,
    string KindLabel,
    string Glyph,
    string Tint,
    string CreatedAt,
    string RpName,
    string PushText,
    string ResultLabel,
    string ResultVariant,
    string RawResult);
