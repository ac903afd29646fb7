/*
 * Discovers cryptographic tokens through the token registry and reads the certificates on a chosen
 * one, building the whole page in code when it is navigated to. The Rescan and Read buttons drive
 * ScanAsync and ReadAsync, which share the last scan's tokens in _found, the _load cancellation
 * source and the buttons' enabled state. ReadAsync opens a session with an optional PIN, renders a
 * card per readable certificate, and offers a details dialog and PEM export for each. Leaving the
 * page cancels and disposes _load, after which both methods return without doing anything.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Client.Controls;
using velsaRa.Domain.Certificates;
using velsaRa.Domain.Tokens;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Presentation.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using static velsaRa.Client.Controls.PageLayout;
#pragma warning disable CA1001, CA1204
namespace velsaRa.Client.Views.Pages;
public sealed partial class TokenReaderPage : Page, IDisposable
{
    private readonly ITokenRegistry _tokens = App.Services.GetRequiredService<ITokenRegistry>();

    private readonly ILocalizationService _l = App.Services.GetRequiredService<ILocalizationService>();
    /// <summary>
    /// Created on each navigation; while it is null, ScanAsync and ReadAsync return at once, so
    /// clicks after the page is left do nothing.
    /// </summary>
    private CancellationTokenSource? _load;
    private readonly StackPanel _backends = Column(10);
    private readonly StackPanel _certificates = Column(12);
    private readonly PasswordBox _pin = new() { MaxWidth = 220, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ComboBox _choice = new() { HorizontalAlignment = HorizontalAlignment.Stretch, DisplayMemberPath = nameof(ReaderChoice.Label) };
    private readonly Button _read = new(), _refresh = new();
    private readonly InfoBar _status = new() { IsClosable = false };
    /// <summary>
    /// Tokens from the last scan; it starts empty, so Read stays disabled until a scan finds at
    /// least one token, and ReadAsync resolves the user's choice against it.
    /// </summary>
    private IReadOnlyList<DiscoveredToken> _found = Array.Empty<DiscoveredToken>();
    /// <summary>
    /// Navigation parameter that drops the page header and the scroll viewer, so the page can sit
    /// inside another page's layout.
    /// </summary>
    public const string Embedded = "embedded";

    public TokenReaderPage() => InitializeComponent();

    private string L(string key) => _l.GetString(key);

    /// <summary>
    /// Combo box item: Label is what the box displays, and Serial is matched back against _found
    /// when reading.
    /// </summary>
    private sealed record ReaderChoice(string Serial, string Label);

    protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        _load = new();
        // The static object.Equals compares a null parameter as false without throwing, so a plain
        // navigation gets the full standalone layout.
        bool embedded = Equals(e.Parameter, Embedded);
        StackPanel root = Column(20);
        Content = embedded ? root : Scroll(root);

        if (!embedded)
        {
            root.Children.Add(Header(L("Nav_TokenReader"), L("Reader_Subtitle")));
        }

        StackPanel backends = Column(12);
        Grid heading = new() { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } } };
        heading.Children.Add(Text(L("Reader_Backends"), "SectionTitleTextBlock"));
        _refresh.Content = L("Reader_Rescan");
        Grid.SetColumn(_refresh, 1);
        heading.Children.Add(_refresh);
        backends.Children.Add(heading);
        backends.Children.Add(_backends);
        root.Children.Add(Card(backends));

        StackPanel controls = Column(12);
        controls.Children.Add(Text(L("Tokens_Objects_Section"), "SectionTitleTextBlock"));
        // Hidden until a scan finds more than one token.
        _choice.Visibility = Visibility.Collapsed;
        controls.Children.Add(_choice);
        StackPanel action = new() { Orientation = Orientation.Horizontal, Spacing = 10 };
        _pin.PlaceholderText = L("Reader_OptionalPin");
        action.Children.Add(_pin);
        _read.Content = L("Reader_Read");
        action.Children.Add(_read);
        controls.Children.Add(action);
        controls.Children.Add(_certificates);
        root.Children.Add(Card(controls));
        root.Children.Add(_status);

        _certificates.Children.Add(Text(L("Reader_NotRead"), "SubtleSubtitleTextBlock"));
        _refresh.Click += async (_, _) => await ScanAsync();
        _read.Click += async (_, _) => await ReadAsync();
        // The first scan runs straight away, so the backend list is filled without a click.
        await ScanAsync();
    }

    private async Task ScanAsync()
    {
        if (_load is null)
        {
            return;
        }

        CancellationToken ct = _load.Token;
        // Both buttons are disabled so that a scan and a read can't overlap; the finally block
        // turns them back on.
        _refresh.IsEnabled = _read.IsEnabled = false;
        try
        {
            // Demo mode leaves _found empty, so the finally block keeps Read disabled.
            if (velsaRa.Application.Demo.DemoMode.IsActive)
            {
                _found = Array.Empty<DiscoveredToken>();
                _backends.Children.Clear();
                _backends.Children.Add(Text(L("Reader_NoBackend"), "SubtleSubtitleTextBlock"));
                _choice.ItemsSource = Array.Empty<ReaderChoice>();
                _choice.Visibility = Visibility.Collapsed;
                return;
            }
            // Discovery runs on the thread pool; if the token is already cancelled, Task.Run
            // throws OperationCanceledException, which the filtered catch below swallows.
            var discovered = await Task.Run(() => _tokens.DiscoverAllAsync(ct), ct);
            // The page may have been left while discovery ran, so the UI is not touched.
            if (ct.IsCancellationRequested)
            {
                return;
            }

            _backends.Children.Clear();
            if (discovered.IsFailure)
            {
                ShowError(L(TokenMessages.RegistryErrorKey(discovered.Error)));
                return;
            }

            _found = discovered.Value;
            // Each available provider gets a card, even one with no tokens. For example, two found
            // tokens whose provider id is "a" show a count of 2 on provider a's card and 0 on the
            // others.
            foreach (ICryptoTokenProvider provider in _tokens.Providers.Where(p => p.IsAvailable))
            {
                StackPanel row = Column(3);
                TextBlock name = Text(provider.DisplayName);
                name.FontWeight = FontWeights.SemiBold;
                row.Children.Add(name);
                row.Children.Add(Text(provider.Id, "LabelTextBlock"));
                row.Children.Add(Text(string.Format(System.Globalization.CultureInfo.CurrentCulture, L("Reader_TokenCount"), _found.Count(t => t.Provider.Id == provider.Id)), "LabelTextBlock"));
                _backends.Children.Add(new Microsoft.UI.Xaml.Controls.Border { Child = row, Padding = new Microsoft.UI.Xaml.Thickness(12), BorderThickness = new Microsoft.UI.Xaml.Thickness(1), BorderBrush = Brush("EidCardStroke"), CornerRadius = new Microsoft.UI.Xaml.CornerRadius(10) });
            }
            if (_backends.Children.Count == 0)
            {
                _backends.Children.Add(Text(L("Reader_NoBackend"), "SubtleSubtitleTextBlock"));
            }

            _choice.ItemsSource = _found.Select(t => new ReaderChoice(t.Info.SerialNumber, t.Info.Label + " · " + t.Info.SerialNumber)).ToArray();
            // Exactly one token is preselected and the box stays hidden. With three tokens the
            // index is -1 and the box is shown, so the user must pick one before reading.
            _choice.SelectedIndex = _found.Count == 1 ? 0 : -1;
            _choice.Visibility = _found.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            _pin.Password = string.Empty;
            _status.IsOpen = false;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception) { ShowError(L("Token_Error_Generic")); }
        finally
        {
            _refresh.IsEnabled = true;
            _read.IsEnabled = _found.Count > 0;
        }
    }

    private async Task ReadAsync()
    {
        if (_load is null)
        {
            return;
        }

        CancellationToken ct = _load.Token;
        var selected = _choice.SelectedItem as ReaderChoice;
        // A single token is used whatever the box holds. Otherwise, when nothing is selected, no
        // serial matches, token stays null and the user is asked to choose.
        var token = _found.Count == 1 ? _found[0] : _found.FirstOrDefault(t => t.Info.SerialNumber == selected?.Serial);
        if (token is null)
        {
            ShowError(L("Reader_SelectToken"));
            return;
        }

        // The PIN is copied out and the box is cleared before opening, so the box does not keep
        // the PIN whether the open succeeds or fails.
        string? pin = _pin.Password;
        _pin.Password = string.Empty;
        _refresh.IsEnabled = _read.IsEnabled = false;
        try
        {
            // An empty box is passed as null rather than as an empty string.
            var opened = await Task.Run(() => _tokens.OpenAsync(token.Provider.Id, token.Info.Id, string.IsNullOrEmpty(pin) ? null : pin, ct), ct);
            pin = string.Empty;
            if (opened.IsFailure)
            {
                ShowError(L(TokenMessages.RegistryErrorKey(opened.Error)));
                return;
            }

            // The session is disposed asynchronously when the method exits, including on the early
            // error returns below.
            await using var session = opened.Value;
            var objects = await Task.Run(() => session.ListObjectsAsync(ct), ct);
            if (objects.IsFailure)
            {
                ShowError(L(TokenMessages.RegistryErrorKey(objects.Error)));
                return;
            }

            // The citizen certificates are fetched once for all rows. If this call fails, the
            // organization line is left out, but the certificates are still listed.
            var citizenCertificates = await App.Services.GetRequiredService<ICitizenCertificateService>().ListAsync(ct);
            if (ct.IsCancellationRequested)
            {
                return;
            }

            _certificates.Children.Clear();
            foreach (TokenObject item in objects.Value.Where(o => o.Kind == TokenObjectKind.Certificate))
            {
                var certificate = await Task.Run(() => session.ReadCertificateAsync(item.Id, ct), ct);
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                // A certificate that can't be read is skipped without an error; if all of them
                // fail, the placeholder below is shown.
                if (certificate.IsFailure)
                {
                    continue;
                }

                byte[] der = certificate.Value;
                // Disposed at the end of each iteration. The buttons' handlers capture only der
                // and serial, so they still work after the certificate is gone.
                using var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(der);
                string? serial = cert.SerialNumber;
                StackPanel row = Column(8);
                // The object label falls back to the object id, followed by the subject's simple
                // name; passing true on the next call gives the issuer's simple name instead.
                TextBlock name = Text((item.Label ?? item.Id) + " · " + cert.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false));
                name.FontWeight = FontWeights.SemiBold;
                row.Children.Add(name);
                row.Children.Add(Field(L("Verify_Field_Issuer"), cert.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, true)));
                // The expiry date uses a fixed yyyy.MM.dd invariant format, followed by the DER
                // size in bytes.
                row.Children.Add(Text("SN " + cert.SerialNumber + " · " + cert.NotAfter.ToString("yyyy.MM.dd", System.Globalization.CultureInfo.InvariantCulture) + " · " + der.Length.ToString(System.Globalization.CultureInfo.InvariantCulture) + " B", "LabelTextBlock"));
                TokenOrganization? org = citizenCertificates.IsSuccess ? TokenCertificateScope.Find(der, citizenCertificates.Value.Certificates)?.Organization : null;
                if (org is not null)
                {
                    row.Children.Add(Field(L("Nav_MyOrganizations"), org.Name + " · " + org.Etsi));
                }

                StackPanel actions = new() { Orientation = Orientation.Horizontal, Spacing = 12 };
                var details = new Button { Content = L("Certificate_Details") };
                // The dialog is given this page's XamlRoot and current theme, so it opens in the
                // same window and matches the page's look.
                details.Click += async (_, _) =>
                {
                    var dialog = new CertDetailDialog
                    {
                        XamlRoot = XamlRoot,
                        RequestedTheme = ActualTheme
                    };
                    dialog.LoadFromDer(der);
                    await dialog.ShowAsync();
                };
                var save = new Button { Content = L("Reader_SavePem") };
                save.Click += async (_, _) =>
                {
                    // A file that can't be written shows an error instead of escaping the handler.
                    try { await SavePemAsync(der, serial); }
                    catch (Exception) { ShowError(L("Token_Error_Generic")); }
                };
                actions.Children.Add(details);
                actions.Children.Add(save);

                row.Children.Add(actions);
                _certificates.Children.Add(new Microsoft.UI.Xaml.Controls.Border { Child = row, Padding = new Microsoft.UI.Xaml.Thickness(12), BorderThickness = new Microsoft.UI.Xaml.Thickness(1), BorderBrush = Brush("EidCardStroke"), CornerRadius = new Microsoft.UI.Xaml.CornerRadius(10) });
            }
            // Also reached when the token holds no certificate objects at all.
            if (_certificates.Children.Count == 0)
            {
                _certificates.Children.Add(Text(L("Reader_NoCertificates"), "SubtleSubtitleTextBlock"));
            }

            // Closes any error left over from an earlier scan or read.
            _status.IsOpen = false;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception) { ShowError(L("Token_Error_Generic")); }
        finally
        {
            pin = string.Empty;
            // Both buttons come back here; Read can safely be enabled because a token was resolved
            // before this point.
            _read.IsEnabled = _refresh.IsEnabled = true;
        }
    }

    private static async Task SavePemAsync(byte[] der, string? serial)
    {
        // A null serial just gives the suggested name "certificate-".
        var picker = new Windows.Storage.Pickers.FileSavePicker { SuggestedFileName = "certificate-" + serial };
        picker.FileTypeChoices.Add("PEM", [".pem"]);
        // A desktop app has to attach the picker to its window handle before showing it.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, App.WindowHandle);
        var file = await picker.PickSaveFileAsync();
        // The result is null when the user cancels the picker, and then nothing is written.
        if (file is not null)
        {
            // The DER bytes are written as base64 text between CERTIFICATE BEGIN and END lines.
            await Windows.Storage.FileIO.WriteTextAsync(file, System.Security.Cryptography.PemEncoding.WriteString("CERTIFICATE", der));
        }
    }

    /// <summary>
    /// One InfoBar is reused for every error, so each message replaces the previous one.
    /// </summary>
    private void ShowError(string message)
    {
        _status.Severity = InfoBarSeverity.Error;
        _status.Message = message;
        _status.IsOpen = true;
    }
    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        // Disposing when the page is left cancels any scan or read still waiting on the registry.
        Dispose();
        base.OnNavigatedFrom(e);
    }
    public void Dispose()
    {
        // Cancel comes before Dispose so that pending operations see the cancellation. Setting the
        // field to null makes repeated calls harmless.
        _load?.Cancel();
        _load?.Dispose();
        _load = null;
        GC.SuppressFinalize(this);
    }
} // class end
