using System.Globalization;
using System.Resources;

namespace velsaRa.Presentation.Services;

/// <summary>
/// Reads the texts from the embedded resources <c>Resources/Strings.resx</c> (Mongolian, the
/// neutral language) and <c>Strings.en.resx</c> (English). Built with a preference path (the host
/// uses <see cref="DefaultPreferencePath"/>), it keeps the chosen language there and reads it back at
/// the next start; built without one, it keeps nothing.
/// </summary>
public sealed class LocalizationService : ILocalizationService
{
    /// <summary>The manifest name the project file gives the resources.</summary>
    public const string ResourceBaseName = "velsaRa.Presentation.Resources.Strings";

    public static readonly CultureInfo Mongolian = CultureInfo.GetCultureInfo("mn");
    public static readonly CultureInfo English = CultureInfo.GetCultureInfo("en");

    private static readonly ResourceManager Resources = new(ResourceBaseName, typeof(LocalizationService).Assembly);

    /// <summary>Where the host keeps the chosen language: <c>%LOCALAPPDATA%\velsaRa\language</c>.</summary>
    public static readonly string DefaultPreferencePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velsaRa", "language");

    private readonly string? _preferencePath;

    public LocalizationService() : this(null)
    {
    }

    /// <summary>Keeps the choice in <paramref name="preferencePath"/>; null keeps nothing.</summary>
    public LocalizationService(string? preferencePath)
    {
        _preferencePath = preferencePath;
        try
        {
            if (preferencePath is not null && File.Exists(preferencePath) && File.ReadAllText(preferencePath).Trim() == "en")
                Current = English;
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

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
        Keep(chosen);
        CultureChanged?.Invoke(this, chosen);
    }

    /// <summary>Writes the choice; a write that fails only means the next start shows Mongolian.</summary>
    private void Keep(CultureInfo culture)
    {
        if (_preferencePath is null) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_preferencePath)!);
            File.WriteAllText(_preferencePath, culture.TwoLetterISOLanguageName);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
