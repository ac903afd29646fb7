namespace velsaRa.Presentation.Services;

// The host (the WinUI client) implements and registers these; the ones nothing in the view models
// calls yet carry no members.

/// <summary>The app themes the settings offer.</summary>
public enum AppTheme
{
    System,
    Light,
    Dark,
}

/// <summary>Applies the light, dark or system theme to the window.</summary>
public interface IThemeService
{
    /// <summary>The chosen theme (kept across runs).</summary>
    AppTheme Current { get; }

    /// <summary>Applies and keeps the theme.</summary>
    void SetTheme(AppTheme theme);
}

/// <summary>The system clipboard.</summary>
public interface IClipboardService
{
}

/// <summary>The prompts the eSign bridge shows the user for a signing request.</summary>
public interface IEsignInteraction
{
}
