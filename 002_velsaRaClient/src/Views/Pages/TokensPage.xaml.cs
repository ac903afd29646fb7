/*
 * Shows two tabs over one TokensViewModel resolved from App.Services: a panel bound to the view
 * model's Eid state, and a frame that navigates to TokenReaderPage the first time its tab is
 * shown. ShowTab is the one place tabs switch: it toggles both panels, recolours both headers
 * through the shared converters, tells Eid which tab is active and can persist the choice.
 * OnNavigatedTo restores the stored tab without rewriting it, then starts a token scan. On unload
 * the page disposes the embedded page and the view model.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using velsaRa.Application.Abstractions;
using velsaRa.Client.Converters;
using velsaRa.Client.Services;
using velsaRa.Infrastructure.Tokens;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;

namespace velsaRa.Client.Views.Pages;

/// <summary>
/// Tokens page: the signed-in device with its certificate sheet on one tab,
/// and a hosted token reader on the other. The chosen tab is remembered
/// across launches.
/// </summary>
/// <remarks>Токены page; x:Bind DataType = TokensViewModel.</remarks>
public sealed partial class TokensPage : Page
{
    /// <summary>
    /// On restore the stored value is compared only with OtherTab, so a missing or any other value
    /// opens the zalberex tab.
    /// </summary>
    private const string TabPreferenceKey = "tokens.tab";
    private const string OtherTab = "other";

    /// <summary>
    /// The converters are called directly from ShowTab rather than from markup, and these static
    /// instances are shared by every page instance.
    /// </summary>
    private static readonly TabUnderlineBrushConverter TabUnderline = new TabUnderlineBrushConverter();
    private static readonly TabForegroundBrushConverter TabForeground = new TabForegroundBrushConverter();

    public TokensViewModel ViewModel { get; }

    public TokensPage()
    {
        ViewModel = App.Services.GetRequiredService<TokensViewModel>();
        InitializeComponent();
        // These named elements exist only once InitializeComponent has run, so this call must
        // follow it.
        ApplyTokenDetailBindings(CertsHeading, ManufacturerLabel, SerialLabel, ErrorText);
        ApplyForeignTokenBindings(NoForeignTokenCard, ForeignCardsRepeater, ForeignTokenCard, ForeignInfoBar,
            ForeignCertsHeading, ForeignCertsText, ForeignManufacturerLabel, ForeignManufacturerValue,
            ForeignSerialLabel, ForeignSerialValue, ForeignErrorText);

        ViewModel.Eid.PropertyChanged += OnEidChanged;

        KeyboardAccelerator esc = new() { Key = VirtualKey.Escape };
        // The sheet is closed only when it is open and the command allows it, and only then is
        // Handled set, so Escape otherwise reaches other handlers.
        esc.Invoked += (_, args) =>
        {
            if (ViewModel.Eid.IsSheetOpen
                && ViewModel.Eid.CloseCommand.CanExecute(null))
            {
                ViewModel.Eid.CloseCommand.Execute(null);
                args.Handled = true;
            }
        };
        KeyboardAccelerators.Add(esc);

        // The handler is detached before the view model is disposed, and the embedded page is
        // disposed only if it implements IDisposable.
        Unloaded += (_, _) =>
        {
            (OtherFrame.Content as IDisposable)?.Dispose();
            ViewModel.Eid.PropertyChanged -= OnEidChanged;
            ViewModel.Dispose();
        };
    }

    /// <summary>Brings the certificate sheet into view when it opens.</summary>
    private void OnEidChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModel.Eid.IsSheetOpen) && ViewModel.Eid.IsSheetOpen)
        {
            // The scroll is queued on the dispatcher rather than run inside the change
            // notification, and a ratio of 0 puts the sheet's top at the top of the view.
            DispatcherQueue.TryEnqueue(() =>
                SheetCard.StartBringIntoView(
                    new BringIntoViewOptions { VerticalAlignmentRatio = 0, AnimationDesired = true }));
        }
    }

    /// <summary>
    /// Warns on the other tab unless both expected vendor token modules are
    /// registered.
    /// </summary>
    private void RefreshOtherNotice()
    {
        // Providers without a module path are dropped by OfType<string>, and only the file names
        // are compared, ignoring case.
        var modules = App.Services.GetRequiredService<ITokenRegistry>().Providers
            .Select(TokenModules.ModulePathOf).OfType<string>()
            .Select(Path.GetFileName)
            .ToList();
        bool zalberex = modules.Any(m => m.StartsWith("HyperPKI", StringComparison.OrdinalIgnoreCase)
                                    || m.StartsWith("eps2003csp11v2", StringComparison.OrdinalIgnoreCase));
        bool eps = modules.Any(m => m.Equals("eps2003csp11.dll", StringComparison.OrdinalIgnoreCase));
        // If only eps2003csp11.dll is registered, eps is true but zalberex is false, so warn is
        // true. An empty list also warns, and the notice closes only when both checks match.
        bool warn = !zalberex || !eps;

        var loc = App.Services.GetRequiredService<ILocalizationService>();
        OtherNotice.Message = loc.GetString("Tokens_Other_NoVendor");
        OtherNotice.IsOpen = warn;
    }

    private void OnZalberexTab(object sender, RoutedEventArgs e) => ShowTab(other: false, remember: true);
    private void OnOtherTab(object sender, RoutedEventArgs e) => ShowTab(other: true, remember: true);

    private void ShowTab(bool other, bool remember)
    {
        if (other && OtherFrame.Content is null)
        {
            // The frame navigates only once, and later switches reuse the page already loaded.
            OtherFrame.Navigate(typeof(TokenReaderPage), "embedded");
        }
        // The notice is checked again on every switch to this tab, so modules registered since the
        // last switch are seen.
        if (other) RefreshOtherNotice();

        ViewModel.Eid.ForeignTab = other;

        ZalberexPanel.Visibility = other ? Visibility.Collapsed : Visibility.Visible;
        OtherPanel.Visibility = other ? Visibility.Visible : Visibility.Collapsed;

        // Tab accent underline and text colour.
        ZalberexTabLine.BorderBrush = (Microsoft.UI.Xaml.Media.Brush)TabUnderline.Convert(!other, typeof(object), null, string.Empty);
        OtherTabLine.BorderBrush = (Microsoft.UI.Xaml.Media.Brush)TabUnderline.Convert(other, typeof(object), null, string.Empty);
        ZalberexTabText.Foreground = (Microsoft.UI.Xaml.Media.Brush)TabForeground.Convert(!other, typeof(object), null, string.Empty);
        OtherTabText.Foreground = (Microsoft.UI.Xaml.Media.Brush)TabForeground.Convert(other, typeof(object), null, string.Empty);

        // Restoring passes remember false, so the value just read is not written back.
        if (remember)
            PreferenceStore.Write(TabPreferenceKey, other ? OtherTab : "zalberex");
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Restore the remembered tab without writing it back.
        ShowTab(PreferenceStore.Read(TabPreferenceKey) == OtherTab, remember: false);

        // Scan for tokens on entry.
        if (ViewModel.ScanTokensCommand.CanExecute(null))
            ViewModel.ScanTokensCommand.Execute(null);
    }

    private void OnCardClick(object sender, RoutedEventArgs e)
    {
        // A click is ignored unless the button's Tag is a string. The path is passed on without a
        // CanExecute check.
        if (sender is Button { Tag: string path })
            ViewModel.Eid.SelectCommand.Execute(path);
    }

    private void OnCertRowClick(object sender, RoutedEventArgs e)
    {
        // As with card clicks, only a string Tag is used, and the path goes to ToggleRowCommand.
        if (sender is Button { Tag: string path })
            ViewModel.Eid.ToggleRowCommand.Execute(path);
    }
}
