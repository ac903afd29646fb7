using System.ComponentModel;
using System.Globalization;
using velsaRa.Presentation.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Services;

/// <summary>
/// Localised strings for XAML bindings (<c>{Binding Strings[Key], Source={StaticResource Localized}}</c>). Raises a whole-indexer
/// change notification when the culture changes in-session.
/// </summary>
[Microsoft.UI.Xaml.Data.Bindable]
public sealed class LocalizedStrings : INotifyPropertyChanged
{
    /// <summary>
    /// This is resolved at field initialisation, so App.Services must be built before XAML creates
    /// this resource.
    /// </summary>
    private readonly ILocalizationService _localization = App.Services.GetRequiredService<ILocalizationService>();

    /// <summary>Subscribes to mid-session culture changes.</summary>
    public LocalizedStrings()
    {
        _localization.CultureChanged += OnCultureChanged;
    }

    /// <summary>Localised string for the resource key; bindings re-read this when the culture changes.</summary>
    public string this[string key] => _localization.GetString(key);

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnCultureChanged(object? sender, CultureInfo culture)
    {
        // "Item[]" is the indexer property name that XAML bindings listen for. One notification
        // refreshes every Strings[Key] binding at once.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }
}
