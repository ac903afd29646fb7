/*
 * Supplies the shared body of a list page: a header with a refresh button, a loading ring, failed
 * and empty messages, and a stack of cards. It writes itself into the page's Content when built
 * and subscribes to the view model's property and collection changes. It redraws everything on
 * each change, on the page's thread. When the page unloads it unhooks both handlers and disposes
 * the view model, and Card builds the row layout that the pages' row factories use.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using velsaRa.Client.Controls;
using velsaRa.Client.Converters;
using velsaRa.Presentation.ViewModels.Pages;

namespace velsaRa.Client.Views.Pages;

/// <summary>
/// The body the list pages (activity, organizations, certificates) share: header, refresh, the loading / failed /
/// empty states and one card per row, kept in step with the view model.
/// </summary>
internal sealed class PersonListView<TRow>
{
    private readonly Page _page;
    private readonly PersonListViewModel<TRow> _vm;
    private readonly Func<TRow, UIElement> _row;
    private readonly StackPanel _rows = PageLayout.Column(12);
    private readonly ProgressRing _loading = new() { IsActive = true, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBlock _failed;
    private readonly TextBlock _empty;

    public PersonListView(Page page, PersonListViewModel<TRow> vm, string title, Func<TRow, UIElement> row)
    {
        _page = page;
        _vm = vm;
        _row = row;
        // These labels, like the subtitle and refresh label, are read once here, so the texts stay
        // as they were at construction.
        _failed = PageLayout.Text(vm.LoadFailedLabel, "SubtleSubtitleTextBlock");
        _empty = PageLayout.Text(vm.EmptyLabel, "SubtleSubtitleTextBlock");

        var root = PageLayout.Column(20);
        var head = new Grid { ColumnSpacing = 12 };
        head.ColumnDefinitions.Add(new ColumnDefinition());
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        head.Children.Add(PageLayout.Header(title, vm.Subtitle));
        // Refresh runs the view model's load command, so the button is enabled or disabled as that
        // command's CanExecute allows.
        var refresh = new Button { Content = vm.RefreshLabel, Command = vm.LoadCommand, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(refresh, 1);
        head.Children.Add(refresh);
        root.Children.Add(head);
        root.Children.Add(_loading);
        root.Children.Add(_failed);
        root.Children.Add(_empty);
        root.Children.Add(_rows);
        page.Content = PageLayout.Scroll(root);

        vm.PropertyChanged += OnChanged;
        vm.Items.CollectionChanged += OnItemsChanged;
        // The view model is disposed here, after both handlers are removed, so the page's
        // ViewModel must not be used once the page has unloaded.
        page.Unloaded += (_, _) =>
        {
            vm.PropertyChanged -= OnChanged;
            vm.Items.CollectionChanged -= OnItemsChanged;
            vm.Dispose();
        };
        Render();
    }

    /// <summary>A card row: glyph badge, title and detail lines, and an optional state pill.</summary>
    public static AppCard Card(string glyph, string title, IEnumerable<string> lines, string? pill = null, string? pillVariant = null)
    {
        // There are three columns: the glyph badge and the pill take their natural width, and the
        // text column takes the rest. Callers rely on the text column being the grid's second
        // child.
        var grid = new Grid { ColumnSpacing = 14 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(new Border
        {
            Width = 40,
            Height = 40,
            CornerRadius = new CornerRadius(11),
            VerticalAlignment = VerticalAlignment.Top,
            Background = PageLayout.Brush("EidAccentSubtleBrush"),
            Child = new FontIcon { Glyph = glyph, FontSize = 18, Foreground = PageLayout.Brush("EidAccentBrush") },
        });
        var text = PageLayout.Column(3);
        var head = PageLayout.Text(title);
        head.FontWeight = FontWeights.SemiBold;
        text.Children.Add(head);
        // Blank and whitespace-only lines are dropped, so callers can pass empty strings for
        // fields they lack.
        foreach (var line in lines.Where(l => !string.IsNullOrWhiteSpace(l)))
        {
            text.Children.Add(PageLayout.Text(line, "LabelTextBlock"));
        }
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        // With no pill text there is no badge, and the third column stays empty.
        if (!string.IsNullOrEmpty(pill))
        {
            var brush = StatusVariantBrushConverter.BrushFor(pillVariant);
            var badge = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = brush,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(8, 2, 8, 2),
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock { Text = pill, FontSize = 12, Foreground = brush },
            };
            Grid.SetColumn(badge, 2);
            grid.Children.Add(badge);
        }
        return PageLayout.Card(grid);
    }

    private void OnChanged(object? sender, PropertyChangedEventArgs e) => Post(Render);

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Post(Render);

    /// <summary>
    /// Runs the action at once on the page's thread and queues it otherwise, so controls are only
    /// touched on their own thread.
    /// </summary>
    private void Post(Action action)
    {
        if (_page.DispatcherQueue.HasThreadAccess) action();
        else _page.DispatcherQueue.TryEnqueue(() => action());
    }

    private void Render()
    {
        _loading.Visibility = _vm.IsLoading ? Visibility.Visible : Visibility.Collapsed;
        _failed.Visibility = _vm.IsLoadFailed ? Visibility.Visible : Visibility.Collapsed;
        _empty.Visibility = _vm.IsEmpty ? Visibility.Visible : Visibility.Collapsed;
        // Every change rebuilds all cards from Items, so the cards always match the collection.
        // The three state flags are applied independently, so more than one state element may be
        // visible at once.
        _rows.Children.Clear();
        foreach (var item in _vm.Items)
        {
            _rows.Children.Add(_row(item));
        }
    }
}
