/*
 * Lists the organizations the person represents as cards through the shared list view and loads
 * them on each navigation.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;

namespace velsaRa.Client.Views.Pages;

/// <summary>The organizations the person represents, with the person's role in each.</summary>
public sealed partial class OrganizationsPage : Page
{
    public OrganizationsViewModel ViewModel { get; }

    public OrganizationsPage()
    {
        ViewModel = App.Services.GetRequiredService<OrganizationsViewModel>();
        InitializeComponent();
        var localization = App.Services.GetRequiredService<ILocalizationService>();
        // The discarded list view lives on through the handlers it registers on the view model,
        // and it replaces the page content.
        _ = new PersonListView<OrgRow>(this, ViewModel, localization.GetString("Nav_MyOrganizations"), Row);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (ViewModel.LoadCommand.CanExecute(null))
            ViewModel.LoadCommand.Execute(null);
    }

    /// <summary>
    /// A null Etsi becomes an empty line that Card drops. The pill always uses the Accent variant.
    /// </summary>
    private static UIElement Row(OrgRow row) =>
        PersonListView<OrgRow>.Card("\uE821", row.Name, [row.Etsi ?? string.Empty], row.RoleLabel, "Accent");
}
