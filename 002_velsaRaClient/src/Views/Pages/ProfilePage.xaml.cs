/*
 * Builds the profile page in code each time it is navigated to. Without a current web session it
 * navigates to "login"; otherwise it fetches the signed-in user's profile and lays out a header,
 * an optional organization card, a hero card with initials and a status badge, and a stats grid. A
 * cancellation source created per navigation guards the single await, and leaving the page
 * disposes it. The certificate figure comes from the shared PersonExtras service rather than the
 * profile response.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using velsaRa.Application.Abstractions;
using velsaRa.Client.Controls;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;
using Colors = Microsoft.UI.Colors;
using Orientation = Microsoft.UI.Xaml.Controls.Orientation;
using FontFamily = Microsoft.UI.Xaml.Media.FontFamily;

namespace velsaRa.Client.Views.Pages;

public sealed partial class ProfilePage : Page, IDisposable
{
    private readonly ILocalizationService _l = App.Services.GetRequiredService<ILocalizationService>();
    private readonly IWebSessionStore _sessions = App.Services.GetRequiredService<IWebSessionStore>();
    private readonly INavigationService _nav = App.Services.GetRequiredService<INavigationService>();
    /// <summary>
    /// Created in OnNavigatedTo and cancelled, disposed and cleared by Dispose.
    /// </summary>
    private CancellationTokenSource? _load;

    public ProfilePage() => InitializeComponent();

    protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        _load = new CancellationTokenSource();
        var ct = _load.Token;
        var session = _sessions.Current;
        // With no session nothing is built and the page content is left as it was.
        if (session is null) { _nav.NavigateTo("login", null); return; }

        var body = PageLayout.Column(20);
        // The layout replaces the page content before the await, so the header is visible while
        // the profile loads.
        Content = PageLayout.Scroll(body);
        body.Children.Add(PageLayout.Header(_l.GetString("Nav_MyId"), _l.GetString("Profile_Subtitle")));

        var profileResult = await App.Services.GetRequiredService<IUserProfileService>().GetMeAsync(ct);
        // Drops the result if the page was left or if the session now belongs to another user; a
        // cleared session also returns, because the null-conditional yields null, which differs
        // from the original id.
        if (ct.IsCancellationRequested || _sessions.Current?.UserId != session.UserId) return;

        // On failure only a generic error bar is added below the header, and no profile sections
        // are shown.
        if (profileResult.IsFailure)
        {
            body.Children.Add(new InfoBar
            {
                IsOpen = true,
                Severity = InfoBarSeverity.Error,
                Message = _l.GetString("Dashboard_Error_Generic")
            });
            return;
        }

        var profile = profileResult.Value;
        // The organization card appears only when the profile carries an organization, shown as
        // name and Etsi joined by a dot.
        if (profile.Organization is { } org)
        {
            body.Children.Add(PageLayout.Card(
                PageLayout.Field(_l.GetString("Nav_MyOrganizations"), $"{org.Name} · {org.Etsi}")));
        }

        var hero = new Grid { ColumnSpacing = 18 };
        hero.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        hero.ColumnDefinitions.Add(new ColumnDefinition());

        // Avatar initials take the first letter of up to two non-empty space-separated words,
        // uppercased, so "anna maria smith" gives "AM" and a blank name gives an empty badge.
        hero.Children.Add(new Border
        {
            Width = 76,
            Height = 76,
            CornerRadius = new CornerRadius(20),
            Background = PageLayout.Brush("EidAccentMutedBrush"),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock
            {
                Text = new string([.. profile.FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(x => x[0])]).ToUpperInvariant(),
                FontSize = 26,
                FontWeight = FontWeights.Bold,
                Foreground = PageLayout.Brush("EidAccentBrush"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        });

        var info = PageLayout.Column(8);
        Grid.SetColumn(info, 1);
        var nameLine = PageLayout.Text(profile.FullName, "HeroTitleTextBlock");
        var statusRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        statusRow.Children.Add(nameLine);
        // The badge uses the success brush for every status; only "active", in any letter case, is
        // replaced by localized text, and other statuses show as received.
        statusRow.Children.Add(new Border
        {
            Background = PageLayout.Brush("EidSuccessBrush"),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(10, 4, 10, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = profile.Status.Equals("active", StringComparison.OrdinalIgnoreCase) ? _l.GetString("Profile_Active") : profile.Status,
                Foreground = new SolidColorBrush(Colors.White),
                FontSize = 12
            }
        });
        info.Children.Add(statusRow);
        // The two identifier rows are added only when their values are not blank.
        if (!string.IsNullOrWhiteSpace(profile.RegNumber))
            info.Children.Add(PageLayout.Field(_l.GetString("Login_Result_NationalId"), profile.RegNumber));
        if (!string.IsNullOrWhiteSpace(profile.NationalId))
            info.Children.Add(PageLayout.Field(_l.GetString("Profile_CivilId"), profile.NationalId));
        hero.Children.Add(info);
        body.Children.Add(PageLayout.Card(hero));
        body.Children.Add(PageLayout.Card(PageLayout.Field(_l.GetString("Profile_Name"), profile.FullName)));

        var statsGrid = new AdaptiveCardPanel { MaxColumns = 2, MinColumnWidth = 220, Spacing = 14 };
        statsGrid.Children.Add(PageLayout.Stat("\uE928", _l.GetString("Profile_Kyc"), ProfileLabels.Kyc(profile.KycLevel, _l)));
        statsGrid.Children.Add(PageLayout.Stat("\uE73E", _l.GetString("Profile_Verification"), ProfileLabels.Verification(profile.KycLevel)));
        statsGrid.Children.Add(PageLayout.Stat("\uE77B", _l.GetString("Profile_Status"),
            profile.Status.Equals("active", StringComparison.OrdinalIgnoreCase) ? _l.GetString("Profile_Active") : profile.Status));
        var extras = App.Services.GetRequiredService<PersonExtras>();
        // An unloaded certificate state shows a dash, a failed load shows short failure text, and
        // any other state formats the valid count with the current culture.
        var certText = extras.CertificatesLoad switch
        {
            ExtrasLoad.NotLoaded => "—",
            ExtrasLoad.Failed => _l.GetString("Common_LoadFailedShort"),
            _ => string.Format(CultureInfo.CurrentCulture, _l.GetString("Profile_CertCount_Format"), extras.ValidCertificateCount)
        };
        statsGrid.Children.Add(PageLayout.Stat("\uE8D7", _l.GetString("Profile_Certificate"), certText));
        body.Children.Add(statsGrid);
    }

    /// <summary>
    /// Disposing here cancels a load still in flight, so its continuation returns at the guard
    /// instead of building UI on a page that was left.
    /// </summary>
    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        Dispose();
        base.OnNavigatedFrom(e);
    }

    /// <summary>
    /// Safe to call more than once, since later calls find the field null; cancelling comes before
    /// disposal so the pending load sees the request.
    /// </summary>
    public void Dispose()
    {
        _load?.Cancel();
        _load?.Dispose();
        _load = null;
        GC.SuppressFinalize(this);
    }
}
