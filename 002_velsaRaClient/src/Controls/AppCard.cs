using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace velsaRa.Client.Controls;

/// <summary>
/// The standard card surface: a rounded, stroked panel around <see cref="Body"/>. Content written inside the element in
/// XAML goes to <see cref="Body"/>.
/// </summary>
[ContentProperty(Name = nameof(Body))]
public sealed partial class AppCard : UserControl
{
    public static readonly DependencyProperty BodyProperty = DependencyProperty.Register(
        nameof(Body), typeof(object), typeof(AppCard),
        new PropertyMetadata(null, (d, e) => ((AppCard)d)._presenter.Content = e.NewValue));

    private readonly ContentPresenter _presenter = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch };
    private readonly Border _surface;

    public AppCard()
    {
        _surface = new Border
        {
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(20),
            Child = _presenter,
        };
        Content = _surface;
        // The brushes follow the theme; they are read once the card is in the window, and again when the theme changes.
        Loaded += (_, _) => ApplyBrushes();
        ActualThemeChanged += (_, _) => ApplyBrushes();
    }

    /// <summary>What the card shows.</summary>
    public object? Body
    {
        get => GetValue(BodyProperty);
        set => SetValue(BodyProperty, value);
    }

    private void ApplyBrushes()
    {
        _surface.Background = PageLayout.Brush("EidCardBackground");
        _surface.BorderBrush = PageLayout.Brush("EidCardStroke");
    }
}
