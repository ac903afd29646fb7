namespace velsaRa.Presentation.Services;

// The host (the WinUI client) implements and registers these; nothing in the view models calls
// them yet, so they carry no members.

/// <summary>Applies the light, dark or system theme to the window.</summary>
public interface IThemeService
{
}

/// <summary>The system clipboard.</summary>
public interface IClipboardService
{
}

/// <summary>The prompts the eSign bridge shows the user for a signing request.</summary>
public interface IEsignInteraction
{
}
