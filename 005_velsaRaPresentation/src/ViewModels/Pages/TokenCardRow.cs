namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// One row in the left-column token stack. Scalar fields only — the
/// view binds directly to these. Selection state lives per-row so
/// XAML triggers off <see cref="IsSelected"/> without a converter.
/// </summary>
public sealed record TokenCardRow(
    string Id,
    string Title,
    string Detail,
    string Serial,
    string Glyph,
    string Tint,
    string PillText,
    string PillVariant,
    bool HasPill,
    bool IsSelected);
