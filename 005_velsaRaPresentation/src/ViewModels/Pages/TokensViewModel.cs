using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// The tokens page: the eID token view and its scan, which also runs whenever a card is inserted
/// or removed.
/// </summary>
public sealed partial class TokensViewModel : ObservableObject, IDisposable
{
    private readonly ITokenPresenceWatcher _presence;
    private readonly ILocalizationService _l10n;
    private readonly IUiDispatcher _ui;
    private readonly EventHandler _onPresenceChanged;
    private readonly EventHandler<CultureInfo> _onCultureChanged;

    public EidTokenViewModel Eid { get; }

    [ObservableProperty] private bool _isScanningTokens;

    /// <summary>Shown while demo mode stands in for the card; empty otherwise.</summary>
    [ObservableProperty] private string _demoHint = string.Empty;

    public TokensViewModel(EidTokenViewModel eid, ITokenPresenceWatcher presence, ILocalizationService l10n, IUiDispatcher ui)
    {
        Eid = eid;
        _presence = presence;
        _l10n = l10n;
        _ui = ui;
        // The watcher raises its event off the UI thread; the scan is started from the UI thread.
        _onPresenceChanged = (_, _) => _ui.Post(() =>
        {
            if (ScanTokensCommand.CanExecute(null))
                ScanTokensCommand.Execute(null);
        });
        _presence.Changed += _onPresenceChanged;
        _onCultureChanged = (_, _) => _ui.Post(RenderHint);
        _l10n.CultureChanged += _onCultureChanged;
        RenderHint();
    }

    private void RenderHint() => DemoHint = DemoMode.IsActive ? _l10n.GetString("Demo_Badge_Hint") : string.Empty;

    /// <summary>Reads the tokens again; the command stays disabled until the scan ends.</summary>
    [RelayCommand]
    private async Task ScanTokensAsync()
    {
        IsScanningTokens = true;
        try
        {
            await Eid.RefreshAsync().ConfigureAwait(false);
        }
        finally
        {
            _ui.Post(() => IsScanningTokens = false);
        }
    }

    public void Dispose()
    {
        _presence.Changed -= _onPresenceChanged;
        _l10n.CultureChanged -= _onCultureChanged;
        Eid.Dispose();
    }
}
