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

    /// <summary>Takes the window's root element and gives it the stored theme.</summary>
    public void ApplyToRoot(FrameworkElement root)
    {
        _root = root;
        root.RequestedTheme = ToElementTheme(PreferenceStore.Read(ThemeKey));
    }

    private static ElementTheme ToElementTheme(string? theme) => theme switch
    {
        "Light" => ElementTheme.Light,
        "Dark" => ElementTheme.Dark,
        _ => ElementTheme.Default,
    };
}
