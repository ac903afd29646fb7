/*
 * Builds the landing page in code each time it is navigated to and replaces the page content. The
 * result is a header plus one card holding a section title and three lines of text, all taken from
 * localized strings.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using velsaRa.Client.Controls;
using velsaRa.Presentation.Services;

namespace velsaRa.Client.Views.Pages;

/// <summary>The landing page: what the app does (sign in, sign PDFs, the eID token).</summary>
public sealed partial class HomePage : Page
{
    private readonly ILocalizationService _l = App.Services.GetRequiredService<ILocalizationService>();

    public HomePage() => InitializeComponent();

    private string L(string key) => _l.GetString(key);

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        var root = PageLayout.Column(20);
        // Each navigation makes a new root, so returning to the page rebuilds it rather than
        // adding to the old one.
        Content = PageLayout.Scroll(root);
        root.Children.Add(PageLayout.Header(L("Nav_Home"), L("Help_Subtitle")));

        var what = PageLayout.Column(10);
        what.Children.Add(PageLayout.Text(L("Help_What_Title"), "SectionTitleTextBlock"));
        foreach (var key in new[] { "Help_What_Login", "Help_What_Sign", "Help_What_Token" })
        {
            what.Children.Add(PageLayout.Text(L(key), "SubtleSubtitleTextBlock"));
        }
        root.Children.Add(PageLayout.Card(what));
    }
}
