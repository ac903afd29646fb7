namespace velsaRa.Presentation.ViewModels;

/// <summary>One sidebar entry: the route it opens, its label in the current language and its Segoe MDL2 glyph.</summary>
public sealed record MenuItem(string Route, string Label, string IconGlyph);
