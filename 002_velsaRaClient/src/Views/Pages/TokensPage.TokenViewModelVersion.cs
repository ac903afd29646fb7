/*
 * Creates the page's view model, hands the page to it, and disables navigation caching.
 */
using velsaRa.Client.Controls;
using velsaRa.Presentation.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace velsaRa.Client.Views.Pages;

public sealed partial class TokensPage : Page
{
    public TokensPage()
    {
        // ViewModels
        ViewModel = new TokenViewModel();

        ViewModel.InitializeListener(this);

        // With caching disabled, each navigation here builds a new page and a new view model.
        NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Disabled;
    }

    public TokenViewModel? ViewModel { get; set; }
}
