/*
 * Builds one of three information screens (support, privacy or a lock/sign-out screen) entirely in
 * code when the page is navigated to, choosing the screen from the navigation parameter.
 * OnNavigatedTo creates a scrolling column and hands it to the matching Build method, which
 * appends cards made through the shared PageLayout helpers. Every visible string except the
 * contact values and version numbers is looked up by key through the localization service held in
 * _l. The lock screen's button signs the user out and then sends navigation to the login route.
 */
using System;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using velsaRa.Application.Abstractions;
using velsaRa.Client.Controls;
using velsaRa.Client.Hosting;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;
using Microsoft.Extensions.DependencyInjection;

namespace velsaRa.Client.Views.Pages;

public sealed partial class InformationPage : Page
{
    /// <summary>
    /// Resolved from App.Services when the page is constructed, so the service provider must
    /// already be built before this page is created.
    /// </summary>
    private readonly ILocalizationService _l = App.Services.GetRequiredService<ILocalizationService>();

    public InformationPage() => InitializeComponent();

    /// <summary>
    /// Lookup helper; each UI string below goes through here by resource key.
    /// </summary>
    private string L(string key) => _l.GetString(key);

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A null or non-string parameter falls back to "support".
        var mode = (e.Parameter as string) ?? "support";

        var root = PageLayout.Column(20);
        // Assigning Content replaces whatever InitializeComponent loaded, and the whole tree is
        // rebuilt on every navigation to this page.
        Content = PageLayout.Scroll(root);

        switch (mode)
        {
            case "support":
                BuildSupport(root);
                break;
            case "privacy":
                BuildPrivacy(root);
                break;
            // Any mode other than "support" or "privacy", including an unexpected string, shows
            // the lock screen.
            default:
                BuildLock(root);
                break;
        }
    }

    // ── SUPPORT ───────────────────────────────────────────────────────────
    private void BuildSupport(StackPanel root)
    {
        root.Children.Add(PageLayout.Header(L("Nav_Support"), L("Help_Subtitle")));

        AddCard(root, L("Help_What_Title"), L("Help_What_Login"), L("Help_What_Sign"), L("Help_What_Token"));

        var steps = PageLayout.Column(12);
        steps.Children.Add(PageLayout.Text(L("Help_Steps_Title"), "SectionTitleTextBlock"));
        // Each key is spliced into two resource keys; for example "Sign" reads
        // Help_Step_Sign_Title and Help_Step_Sign_Body.
        foreach (var k in new[] { "Login", "Sign", "Trouble" })
        {
            var step = PageLayout.Column(4);
            var stepTitle = PageLayout.Text(L("Help_Step_" + k + "_Title"));
            stepTitle.FontWeight = FontWeights.SemiBold;
            step.Children.Add(stepTitle);
            step.Children.Add(PageLayout.Text(L("Help_Step_" + k + "_Body"), "SubtleSubtitleTextBlock"));
            steps.Children.Add(step);
        }
        root.Children.Add(PageLayout.Card(steps));

        var contact = PageLayout.Column(10);
        contact.Children.Add(PageLayout.Text(L("Help_Contact_Title"), "SectionTitleTextBlock"));
        contact.Children.Add(ContactRow("\uE717", L("Help_Contact_Phone"), "+1 555 0100",
            "tel:+15550100"));
        contact.Children.Add(ContactRow("\uE715", L("Help_Contact_Email"), "support@helpdesk.example",
            "mailto:support@helpdesk.example"));
        root.Children.Add(PageLayout.Card(contact));

        var links = PageLayout.Column(8);
        links.Children.Add(PageLayout.Text(L("Help_Links_Title"), "SectionTitleTextBlock"));
        // Each tuple pairs a suffix for the Help_Link_ resource key with the address the button
        // opens.
        foreach (var (key, url) in new[]
                 {
                     ("Portal", "https://portal.example/"),
                     ("Privacy", "https://portal.example/privacy"),
                     ("Terms", "https://portal.example/terms"),
                     ("Trust", "https://portal.example/trust"),
                     ("Verify", "https://ca.portal.example/verify"),
                 })
            links.Children.Add(new HyperlinkButton
            {
                Content = L("Help_Link_" + key),
                NavigateUri = new Uri(url),
                Padding = new Microsoft.UI.Xaml.Thickness(0, 4, 0, 4)
            });
        root.Children.Add(PageLayout.Card(links));

        // Keeps only the text before the first space, so a display version of "1.4.2 beta" shows
        // as "1.4.2".
        var display = AppHost.DisplayVersion.Split(' ')[0];
        var seg = AppHost.AssemblyVersion.Split('+')[0].Split('.');
        var build = seg.Length == 4 && seg[3] != "0" ? seg[3] : "—";
        AddCard(root, L("Settings_About_Title"),
            $"{L("Settings_Version")} {display} · {L("Settings_About_Build")} {build}");
    }

    /// <summary>
    /// Lays out one contact line in four columns: a 20 px icon, a 96 px label, the value sized to
    /// its text, and an icon-only link that opens the given URI.
    /// </summary>
    private static Grid ContactRow(string glyph, string label, string value, string url)
    {
        var row = new Grid { ColumnSpacing = 10 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(96) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var icon = new FontIcon { Glyph = glyph, FontSize = 13, Foreground = PageLayout.Brush("EidAccentBrush") };
        row.Children.Add(icon);
        var lab = PageLayout.Text(label, "LabelTextBlock");
        Grid.SetColumn(lab, 1);
        row.Children.Add(lab);
        // Selection is enabled so the user can copy the number or address instead of only
        // following the link.
        var val = new TextBlock
        {
            Text = value,
            FontWeight = FontWeights.SemiBold,
            IsTextSelectionEnabled = true,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(val, 2);
        row.Children.Add(val);
        var go = new HyperlinkButton
        {
            Content = new FontIcon { Glyph = "\uE8A7", FontSize = 13 },
            NavigateUri = new Uri(url),
            Padding = new Microsoft.UI.Xaml.Thickness(4)
        };
        // The link shows only an icon, so this gives assistive technology readable text built from
        // the label and value.
        AutomationProperties.SetName(go, label + ": " + value);
        Grid.SetColumn(go, 3);
        row.Children.Add(go);
        return row;
    }

    /// <summary>
    /// Adds a card with a section title and one subtle text block per line; with no lines the card
    /// holds only the title.
    /// </summary>
    private static void AddCard(StackPanel parent, string title, params string[] lines)
    {
        var panel = PageLayout.Column(10);
        panel.Children.Add(PageLayout.Text(title, "SectionTitleTextBlock"));
        foreach (var l in lines) panel.Children.Add(PageLayout.Text(l, "SubtleSubtitleTextBlock"));
        parent.Children.Add(PageLayout.Card(panel));
    }

    // ── PRIVACY ────────────────────────────────────────────────────────────
    private void BuildPrivacy(StackPanel root)
    {
        root.Children.Add(PageLayout.Header(L("Nav_Privacy"), L("Privacy_Subtitle")));

        var policy = PageLayout.Column(10);
        policy.Children.Add(PageLayout.Text(L("Privacy_Full_Title"), "SectionTitleTextBlock"));
        policy.Children.Add(PageLayout.Text(L("Privacy_Full_Body"), "SubtleSubtitleTextBlock"));
        policy.Children.Add(new HyperlinkButton
        {
            Content = L("Privacy_Full_Link"),
            NavigateUri = new Uri("https://portal.example/privacy")
        });
        root.Children.Add(PageLayout.Card(policy));

        AddCard(root, L("Privacy_Stored_Title"),
            L("Privacy_Stored_Session"), L("Privacy_Stored_Settings"), L("Privacy_Stored_Files"), L("Privacy_Stored_Logs"));
        AddCard(root, L("Privacy_Sent_Title"),
            L("Privacy_Sent_Login"), L("Privacy_Sent_Pdf"), L("Privacy_Sent_Profile"));
        AddCard(root, L("Privacy_Never_Title"),
            L("Privacy_Never_Pins"), L("Privacy_Never_Key"));
        // The bridge card takes a single body line, unlike the multi-line cards above.
        AddCard(root, L("Privacy_Bridge_Title"),
            L("Privacy_Bridge_Body"));

        var contact = PageLayout.Column(10);
        contact.Children.Add(PageLayout.Text(L("Privacy_Requests_Title"), "SectionTitleTextBlock"));
        contact.Children.Add(PageLayout.Text(L("Privacy_Requests_Body"), "SubtleSubtitleTextBlock"));
        contact.Children.Add(new HyperlinkButton
        {
            Content = "support@helpdesk.example",
            NavigateUri = new Uri("mailto:support@helpdesk.example")
        });
        root.Children.Add(PageLayout.Card(contact));
    }

    // ── LOCK ───────────────────────────────────────────────────────────────
    private void BuildLock(StackPanel root)
    {
        root.Children.Add(PageLayout.Header(L("Nav_Lock"), L("Lock_Subtitle")));

        var panel = PageLayout.Column(16);
        // Vertical padding inside the card, on top of the 16 px spacing between the icon, title,
        // body and button.
        panel.Padding = new Microsoft.UI.Xaml.Thickness(0, 14, 0, 14);
        var lockIcon = new FontIcon { Glyph = "\uE72E", FontSize = 26, Foreground = PageLayout.Brush("EidDangerBrush"),
            HorizontalAlignment = HorizontalAlignment.Center };
        panel.Children.Add(lockIcon);
        var title = PageLayout.Text(L("Lock_Title"));
        title.FontSize = 16;
        title.FontWeight = FontWeights.Bold;
        title.HorizontalAlignment = HorizontalAlignment.Center;
        panel.Children.Add(title);
        var body = PageLayout.Text(L("Lock_Body"), "SubtleSubtitleTextBlock");
        // Limits the body width so centered text wraps into a narrow block instead of spanning the
        // card.
        body.MaxWidth = 380;
        body.TextAlignment = TextAlignment.Center;
        body.HorizontalAlignment = HorizontalAlignment.Center;
        panel.Children.Add(body);

        var doLock = new Button
        {
            Content = L("Lock_Button"), Name = "LockButton",
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = PageLayout.Brush("EidDangerBrush"),
            Padding = new Microsoft.UI.Xaml.Thickness(16, 10, 16, 10)
        };
        // The handler waits for LogoutAsync to finish before navigating, so the login route is
        // shown only after the sign-out call completes; both services are resolved at click time,
        // not when the page is built.
        doLock.Click += async (_, _) =>
        {
            await App.Services.GetRequiredService<ICitizenAuthService>().LogoutAsync();
            App.Services.GetRequiredService<INavigationService>().NavigateTo("login");
        };
        panel.Children.Add(doLock);
        root.Children.Add(PageLayout.Card(panel));
    }
}
