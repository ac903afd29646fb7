/*
 * Lists the person's certificates as cards through the shared list view and reloads them on each
 * navigation. Every card that carries DER bytes gets a details button, which opens a new
 * CertDetailDialog filled from those bytes.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using velsaRa.Client.Controls;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;

namespace velsaRa.Client.Views.Pages;

/// <summary>The person's certificates as the portal lists them; each opens its details.</summary>
public sealed partial class CertificatesPage : Page
{
    private readonly ILocalizationService _l = App.Services.GetRequiredService<ILocalizationService>();

    public CertificatesViewModel ViewModel { get; }

    public CertificatesPage()
    {
        ViewModel = App.Services.GetRequiredService<CertificatesViewModel>();
        InitializeComponent();
        _ = new PersonListView<CertificateRow>(this, ViewModel, _l.GetString("Nav_Certificates"), Row);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (ViewModel.LoadCommand.CanExecute(null))
            ViewModel.LoadCommand.Execute(null);
    }

    private UIElement Row(CertificateRow row)
    {
        // An empty ValidUntil becomes an empty line, which Card leaves out like any other blank
        // line.
        var card = PersonListView<CertificateRow>.Card("\uE8D7", row.TypeLabel,
        [
            row.Subject,
            row.HolderLabel + " · " + row.StorageLabel,
            row.ValidUntil.Length == 0 ? string.Empty : string.Format(CultureInfo.CurrentCulture, _l.GetString("Tk_validUntil"), row.ValidUntil),
            _l.GetString("SigVerify_Field_Serial") + ": " + row.SerialNumber,
        ], row.StateLabel, row.StateVariant);
        // This relies on Card's layout: the body is the grid Card built, child 0 is the glyph
        // badge and child 1 is the text column, so the button lands under the detail lines. A row
        // without DER bytes has nothing to show and gets no button.
        if (row.Der.Length > 0 && card.Body is Grid grid && grid.Children[1] is StackPanel text)
        {
            var details = new Button { Content = ViewModel.DetailsLabel, Margin = new Thickness(0, 6, 0, 0) };
            details.Click += async (_, _) =>
            {
                // A ContentDialog needs a XamlRoot before it can open. The theme copies the page's
                // so the dialog matches it.
                var dialog = new CertDetailDialog { XamlRoot = XamlRoot, RequestedTheme = ActualTheme };
                dialog.LoadFromDer(row.Der);
                await dialog.ShowAsync();
            };
            text.Children.Add(details);
        }
        return card;
    }
}
