using System.Globalization;

namespace velsaRa.Presentation.Services;

/// <summary>
/// The UI texts in the chosen language (Mongolian by default, or English).
/// </summary>
public interface ILocalizationService
{
    /// <summary>The language the texts are read in.</summary>
    CultureInfo Current { get; }

    /// <summary>Raised after <see cref="SetCulture"/> switched the language.</summary>
    event EventHandler<CultureInfo> CultureChanged;

    /// <summary>The text for the key; a key without a text comes back as the key itself.</summary>
    string GetString(string key);

    /// <summary>Switches the language and raises <see cref="CultureChanged"/>.</summary>
    void SetCulture(CultureInfo culture);
}
