using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using velsaRa.Application.Abstractions;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>One entry of a settings list; the list shows <see cref="Label"/>.</summary>
public sealed record SettingsChoice(string Key, string Label)
{
    public override string ToString() => Label;
}

/// <summary>
/// The settings the page binds: language, theme, the eSign signing mode (token or portal) and the
/// state of the eSign browser bridge.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _l10n;
    private readonly IThemeService _theme;
    private readonly IEsignPreferences _esign;
    private readonly IEsignBridgeService _bridge;

    public SettingsViewModel(ILocalizationService l10n, IThemeService theme, IEsignPreferences esign, IEsignBridgeService bridge)
    {
        _l10n = l10n;
        _theme = theme;
        _esign = esign;
        _bridge = bridge;
        AvailableLanguages = [.. new[] { "mn", "en" }.Select(k => new SettingsChoice(k, l10n.GetString("Settings_Language_" + k)))];
        AvailableThemes = [.. Enum.GetNames<AppTheme>().Select(k => new SettingsChoice(k, l10n.GetString("Settings_Theme_" + k)))];
        _l10n.CultureChanged += OnCultureChanged;
        _esign.UseTokenChanged += OnUseTokenChanged;
        RefreshTexts();
    }

    public IReadOnlyList<SettingsChoice> AvailableLanguages { get; }
    public IReadOnlyList<SettingsChoice> AvailableThemes { get; }

    /// <summary>The language entry of the current culture; choosing another switches the texts (kept across runs).</summary>
    /// <remarks>Typed object: the list's SelectedItem binds to it both ways.</remarks>
    public object? SelectedLanguage
    {
        get => AvailableLanguages.FirstOrDefault(c => c.Key == _l10n.Current.TwoLetterISOLanguageName);
        set
        {
            if (value is SettingsChoice choice && choice.Key != _l10n.Current.TwoLetterISOLanguageName)
                _l10n.SetCulture(CultureInfo.GetCultureInfo(choice.Key));
        }
    }

    /// <summary>The theme entry of the current theme; choosing another applies it through the theme service.</summary>
    public object? SelectedTheme
    {
        get => AvailableThemes.FirstOrDefault(c => c.Key == _theme.Current.ToString());
        set
        {
            if (value is SettingsChoice choice && Enum.TryParse<AppTheme>(choice.Key, out var theme) && theme != _theme.Current)
            {
                _theme.SetTheme(theme);
                OnPropertyChanged();
            }
        }
    }

    /// <summary>eSign signs with the token when on, with the portal when off.</summary>
    public bool UseToken
    {
        get => _esign.UseToken;
        set => _esign.SetUseToken(value);
    }

    [ObservableProperty] private string _languageSectionTitle = string.Empty;
    [ObservableProperty] private string _themeSectionTitle = string.Empty;
    [ObservableProperty] private string _esignSectionTitle = string.Empty;
    [ObservableProperty] private string _esignBridgeLabel = string.Empty;

    /// <summary>"Listening on port N" or "Not running".</summary>
    [ObservableProperty] private string _esignStatus = string.Empty;

    /// <summary>The status dot: "OK" while the bridge listens, else "Idle".</summary>
    [ObservableProperty] private string _esignStatusVariant = "Idle";

    private void OnCultureChanged(object? sender, CultureInfo culture)
    {
        RefreshTexts();
        OnPropertyChanged(nameof(SelectedLanguage));
    }

    private void OnUseTokenChanged(object? sender, bool value) => OnPropertyChanged(nameof(UseToken));

    private void RefreshTexts()
    {
        LanguageSectionTitle = _l10n.GetString("Settings_Language_Title");
        ThemeSectionTitle = _l10n.GetString("Settings_Theme_Title");
        EsignSectionTitle = _l10n.GetString("Settings_Esign_Title");
        EsignBridgeLabel = _l10n.GetString("Settings_Esign_Bridge");
        EsignStatus = _bridge.IsRunning
            ? string.Format(_l10n.Current, _l10n.GetString("Settings_Esign_Running_Format"), _bridge.WsPort)
            : _l10n.GetString("Settings_Esign_Stopped");
        EsignStatusVariant = _bridge.IsRunning ? "OK" : "Idle";
    }

    public void Dispose()
    {
        _l10n.CultureChanged -= OnCultureChanged;
        _esign.UseTokenChanged -= OnUseTokenChanged;
    }
}
