/*
 * Code-behind for a settings page that fills its controls from stored preferences, the
 * launch-at-login state, the configured backend address and the assembly version, then writes
 * changes back as the user toggles or saves. The _ready flag is set only after the constructor has
 * populated the controls, so the toggle handlers don't store those initial values. The view model
 * comes from the service container and is disposed when the page unloads.
 */
using System;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Configuration;
using velsaRa.Client.Hosting;
using velsaRa.Client.Services;
using velsaRa.Infrastructure.Esign;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace velsaRa.Client.Views.Pages;

/// <summary>User preferences: language, launch-at-startup, theme, and the signing engine.</summary>
public sealed partial class SettingsPage : Page
{
    private bool _ready;

    public SettingsViewModel ViewModel { get; }

    private static string L(string key) => App.Services.GetRequiredService<ILocalizationService>().GetString(key);

    public SettingsPage()
    {
        ViewModel = App.Services.GetRequiredService<SettingsViewModel>();
        InitializeComponent();

        StartupToggle.IsOn = LaunchAtLogin.IsOn;
        BackgroundToggle.IsOn = PreferenceStore.Read("ui.background") == "true";
        ServerAddress.Text = PortalAddressPreference.Read() ?? string.Empty;
        // When no address has been saved, the placeholder shows the configured backend base URL.
        ServerAddress.PlaceholderText = App.Services.GetRequiredService<IOptions<velsaRaOptions>>().Value.Backend.BaseUrl;
        AboutVersion.Text = AppHost.DisplayVersion;
        AboutBuild.Text = typeof(App).Assembly.GetName().Version?.ToString() ?? "—";
        // The back-to-login link is visible only when there is no current web session.
        LoginBack.Visibility = App.Services.GetRequiredService<IWebSessionStore>().Current == null ? Visibility.Visible : Visibility.Collapsed;
        _ready = true;
        Unloaded += (_, _) => ViewModel.Dispose();
    }

    private void OnBackToLogin(object sender, RoutedEventArgs e)
        => App.Services.GetRequiredService<INavigationService>().NavigateTo("login");

    private void OnStartupToggled(object sender, RoutedEventArgs e)
    {
        if (!_ready) return; // toggle fires while the page is being assembled; ignore it
        // A false result only opens the error bar; the toggle keeps the user's choice.
        if (!LaunchAtLogin.Set(StartupToggle.IsOn))
        {
            StartupError.Message = L("Settings_SaveFailed"); StartupError.IsOpen = true;
        }
    }

    private void OnBackgroundToggled(object sender, RoutedEventArgs e)
    {
        // Stored as "true" or "false", matching the constructor, which treats any value other than
        // "true" as off.
        if (_ready) PreferenceStore.Write("ui.background", BackgroundToggle.IsOn ? "true" : "false");
    }

    private void OnSaveAddress(object sender, RoutedEventArgs e)
    {
        var saved = PortalAddressPreference.Save(ServerAddress.Text);
        ServerResult.Severity = InfoBarSeverity.Error;
        ServerResult.Message = L("Settings_ServerInvalid");
        // The bar is only ever an error and opens only when Save returns false.
        ServerResult.IsOpen = !saved;
        // After a successful save, the box is reloaded with the stored value.
        if (saved) ServerAddress.Text = PortalAddressPreference.Read() ?? string.Empty;
    }

    private void OnAddressKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter reuses the save handler, and marking the key handled stops further processing.
        if (e.Key == VirtualKey.Enter) { OnSaveAddress(sender, e); e.Handled = true; }
    }

    private void OnSelfTest(object sender, RoutedEventArgs e)
        => SelfTestResult.Text = EsignCrypto.SelfTest();
}
