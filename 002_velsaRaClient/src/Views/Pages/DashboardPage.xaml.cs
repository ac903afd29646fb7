using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace velsaRa.Client.Views.Pages
{
    public sealed partial class DashboardPage : Page
    {
        public velsaRa.Presentation.ViewModels.Pages.DashboardViewModel ViewModel { get; }

        public DashboardPage()
        {
            // Resolved before InitializeComponent, because the x:Bind setup that runs there reads
            // ViewModel.
            ViewModel = App.Services.GetRequiredService<velsaRa.Presentation.ViewModels.Pages.DashboardViewModel>();
            this.InitializeComponent();

            // Each unload disposes this view model, which is resolved only in the constructor.
            this.Unloaded += (_, _) => this.ViewModel.Dispose();
        }

        /// <summary>
        /// The hero card is a Grid built as [info (*) | status (auto)]. Below ~350 effective px the
        /// two no longer fit side by side, so the status column collapses to zero width and its card
        /// slides under the info card on row 1 — stacking the hero vertically instead of clipping it.
        /// </summary>
        private void OnHeroMetaSizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            var stack = e.NewSize.Width < 350;
            Grid.SetColumn(HeroStatus, stack ? 0 : 1);
            Grid.SetRow(HeroStatus, stack ? 1 : 0);
            HeroStatusColumn.Width = stack ? new GridLength(0) : GridLength.Auto;
            // Row 1 is empty when the cards sit side by side, so spacing stays 0 there to avoid an
            // extra gap below the hero.
            HeroMeta.RowSpacing = stack ? 8 : 0;
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (ViewModel.LoadCommand.CanExecute(null))
            {
                ViewModel.LoadCommand.Execute(null);
            }
        }
    }
}
