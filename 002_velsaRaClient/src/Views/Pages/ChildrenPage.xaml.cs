/*
 * Shows a list of child records. The constructor takes a ChildrenViewModel from App.Services and
 * disposes it when the page unloads, and navigating to the page runs its load command. Each
 * ItemsRepeater element that is an AppCard gets its body built in code from the matching row of
 * ViewModel.Items: a header with icon, name, registration number and an optional status pill, then
 * a divider and date fields when any date is filled. Revoke buttons pass the ChildRow in their Tag
 * to the view model's revoke command.
 */
using velsaRa.Presentation.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace velsaRa.Client.Views.Pages;

public sealed partial class ChildrenPage : Page
{
    public ChildrenViewModel ViewModel { get; }

    public ChildrenPage()
    {
        ViewModel = App.Services.GetRequiredService<ChildrenViewModel>();
        InitializeComponent();
        Unloaded += (_, _) => ViewModel.Dispose();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Execute runs only when CanExecute allows it, so navigating here while the command is
        // unavailable does nothing.
        if (ViewModel.LoadListCommand.CanExecute(null))
            ViewModel.LoadListCommand.Execute(null);
    }

    private void OnChildPrepared(ItemsRepeater sender, ItemsRepeaterElementPreparedEventArgs args)
    {
        // Elements other than AppCard, or an index no longer inside Items (for example after the
        // list shrank), are left untouched.
        if (args.Element is not Controls.AppCard card || args.Index >= ViewModel.Items.Count) return;
        var row = ViewModel.Items[args.Index];
        var loc = App.Services.GetRequiredService<Presentation.Services.ILocalizationService>();

        var body = Controls.PageLayout.Column(14);

        var head = new Grid { ColumnSpacing = 14 };
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        head.ColumnDefinitions.Add(new ColumnDefinition());
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var icon = new Border
        {
            Width = 46, Height = 46, CornerRadius = new CornerRadius(12),
            Background = Controls.PageLayout.Brush("EidAccentSubtleBrush"),
            Child = new FontIcon { Glyph = "\uE77B", FontSize = 22, Foreground = Controls.PageLayout.Brush("EidAccentBrush") }
        };
        head.Children.Add(icon);

        var info = Controls.PageLayout.Column(3);
        var title = Controls.PageLayout.Text(row.Name, null);
        title.FontSize = 16;
        title.FontWeight = Microsoft.UI.Text.FontWeights.Bold;
        info.Children.Add(title);
        info.Children.Add(Controls.PageLayout.Text(row.RegNo, "LabelTextBlock"));
        Grid.SetColumn(info, 1);
        head.Children.Add(info);

        // The pill takes the third, auto-width column only when the status label has visible text.
        if (!string.IsNullOrWhiteSpace(row.StatusLabel))
        {
            var pillText = Controls.PageLayout.Text(row.StatusLabel, null);
            pillText.FontSize = 12;
            pillText.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
            // Only the exact variant "OK" gets the success brush; any other value, null included,
            // shows the warning brush.
            var pillBrush = Controls.PageLayout.Brush(row.StatusVariant == "OK" ? "EidSuccessBrush" : "EidWarningBrush");
            pillText.Foreground = pillBrush;
            var pill = new Border
            {
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(10, 4, 10, 4),
                VerticalAlignment = VerticalAlignment.Top,
                BorderThickness = new Thickness(1),
                BorderBrush = pillBrush,
                Child = pillText
            };
            Grid.SetColumn(pill, 2);
            head.Children.Add(pill);
        }

        body.Children.Add(head);

        var dates = new Grid { ColumnSpacing = 12 };
        var fields = new[]
        {
            ("Child_Birth", row.BirthDate),
            ("Child_CertUntil", row.CertUntil),
        };
        // Each key is a resource key that loc.GetString turns into the field's label.
        foreach (var (k, v) in fields)
        {
            if (string.IsNullOrWhiteSpace(v)) continue;
            // Each non-blank date gets the next column index, so blank ones leave no gap: with
            // BirthDate blank, CertUntil lands in column 0 and the grid has one column.
            var column = dates.ColumnDefinitions.Count;
            dates.ColumnDefinitions.Add(new ColumnDefinition());
            var dateField = Controls.PageLayout.Field(loc.GetString(k), v);
            Grid.SetColumn(dateField, column);
            dates.Children.Add(dateField);
        }

        // With both dates blank, neither the divider nor the empty grid is added.
        if (dates.Children.Count > 0)
        {
            body.Children.Add(new Border { Height = 1, Background = Controls.PageLayout.Brush("EidCardStroke") });
            body.Children.Add(dates);
        }

        card.Body = body;
    }

    private void OnRevokeClick(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored unless the sender is a Button whose Tag holds a ChildRow that the
        // revoke command accepts.
        if (sender is Button b && b.Tag is ChildRow row && ViewModel.RevokeCommand.CanExecute(row))
            ViewModel.RevokeCommand.Execute(row);
    }
}
