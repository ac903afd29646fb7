using velsaRa.Presentation.Services;
using Microsoft.UI.Xaml;

namespace velsaRa.Client.Services;

/// <summary>
/// Applies the theme chosen in Settings (light, dark or the system's) to the window's root element; the choice is kept in
/// <see cref="PreferenceStore"/> under <c>ui.theme</c>.
/// </summary>
public sealed class ThemeService : IThemeService
{
    private const string ThemeKey = "ui.theme";

    private FrameworkElement? _root;

    /// <inheritdoc />
    public AppTheme Current => Enum.TryParse(PreferenceStore.Read(ThemeKey), out AppTheme theme) ? theme : AppTheme.System;

    /// <inheritdoc />
    public void SetTheme(AppTheme theme)
    {
        PreferenceStore.Write(ThemeKey, theme.ToString());
        Apply();
    }

    /// <summary>Takes the window's root element and gives it the chosen theme.</summary>
    public void ApplyToRoot(FrameworkElement root)
    {
        _root = root;
        Apply();
    }

    private void Apply()
    {
        if (_root is null)
        {
            return;
        }

        _root.RequestedTheme = Current switch
        {
            AppTheme.Light => ElementTheme.Light,
            AppTheme.Dark => ElementTheme.Dark,
            _ => ElementTheme.Default,
        };
    }
}
