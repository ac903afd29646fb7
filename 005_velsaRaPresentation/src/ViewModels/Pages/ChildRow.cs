namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// One row in the children table inside an Application card.
/// Matches the <c>.tr.children</c> pattern — indented slightly more
/// than the parent RP row and tinted with <c>--bg-soft</c> so it
/// reads as nested.
/// </summary>
public sealed record ChildRow(
    string Etsi,
    string RegNo,
    string Name,
    string BirthDate,
    string StatusLabel,
    string StatusVariant,
    string CertUntil);
