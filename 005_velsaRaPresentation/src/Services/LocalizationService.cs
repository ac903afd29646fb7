using System.Globalization;
using System.Resources;

namespace velsaRa.Presentation.Services;

/// <summary>
/// Reads the texts from the embedded resources <c>Resources/Strings.resx</c> (Mongolian, the
/// neutral language) and <c>Strings.en.resx</c> (English).
/// </summary>
public sealed class LocalizationService : ILocalizationService
{
    /// <summary>The manifest name the project file gives the resources.</summary>
    public const string ResourceBaseName = "velsaRa.Presentation.Resources.Strings";

    public static readonly CultureInfo Mongolian = CultureInfo.GetCultureInfo("mn");
    public static readonly CultureInfo English = CultureInfo.GetCultureInfo("en");

    private static readonly ResourceManager Resources = new(ResourceBaseName, typeof(LocalizationService).Assembly);

    public CultureInfo Current { get; private set; } = Mongolian;

    public event EventHandler<CultureInfo>? CultureChanged;

    public string GetString(string key)
    {
        string? text;
        try
        {
            text = Resources.GetString(key, Current);
        }
        catch (MissingManifestResourceException)
        {
            text = null;
        }
        return string.IsNullOrEmpty(text) ? key : text;
    }

    public void SetCulture(CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);
        // Only Mongolian and English have texts; any other language reads English.
        var chosen = culture.TwoLetterISOLanguageName == "mn" ? Mongolian : English;
        if (Equals(chosen, Current))
            return;
        Current = chosen;
        CultureChanged?.Invoke(this, chosen);
    }
}
