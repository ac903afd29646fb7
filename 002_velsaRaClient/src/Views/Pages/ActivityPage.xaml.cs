/*
 * Shows the activity log as cards through the shared list view and loads it each time the page is
 * navigated to.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;

namespace velsaRa.Client.Views.Pages;

/// <summary>This PC's own actions while signed in (the desktop activity log).</summary>
public sealed partial class ActivityPage : Page
{
    public ActivityViewModel ViewModel { get; }

    public ActivityPage()
    {
        ViewModel = App.Services.GetRequiredService<ActivityViewModel>();
        InitializeComponent();
        var localization = App.Services.GetRequiredService<ILocalizationService>();
        // The list view replaces the page content. The discarded instance stays alive through the
        // handlers it registers on the view model.
        _ = new PersonListView<LogRow>(this, ViewModel, localization.GetString("Nav_Activity"), Row);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (ViewModel.LoadCommand.CanExecute(null))
            ViewModel.LoadCommand.Execute(null);
    }

    /// <summary>
    /// The second line joins RpName and PushText with " · " and skips empty parts, so "Bank" with
    /// an empty text gives just "Bank".
    /// </summary>
    private static UIElement Row(LogRow row) => PersonListView<LogRow>.Card(
        row.Glyph, row.KindLabel, [string.Join(" · ", new[] { row.RpName, row.PushText }.Where(s => !string.IsNullOrEmpty(s))), row.CreatedAt],
        row.ResultLabel, row.ResultVariant);
}
