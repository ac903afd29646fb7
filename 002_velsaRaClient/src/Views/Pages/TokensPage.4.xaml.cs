using velsaRa.Presentation.ViewModels.Pages;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace velsaRa.Client.Views.Pages;

/// <summary>Токены page; x:Bind DataType = TokensViewModel.</summary>
public sealed partial class TokensPage : Page
{
    public TokensViewModel ViewModel { get; }

    public TokensPage()
    {
        // ViewModel must be set before InitializeComponent, because x:Bind and the Bind helper
        // read it while the page is built.
        ViewModel = App.Services.GetRequiredService<TokensViewModel>();
        InitializeComponent();
    }
}
