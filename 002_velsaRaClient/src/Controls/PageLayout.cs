using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace velsaRa.Client.Controls;

/// <summary>
/// Builds the polished page shells every feature screen uses: a centered, max-width
/// body inside a scroll viewer, with a glyph header and stacked cards.
/// </summary>
internal static class PageLayout
{
    /// <summary>
    /// Resolves a theme-aware brush by key. Generic resources are flattened at load,
    /// so the theme variants in the dictionary have to be read directly — looking
    /// only the current theme up keeps the default from shadowing it.
    /// </summary>
    public static Brush Brush(string key)
    {
        var content = App.Window?.Content as FrameworkElement;
        // Any theme other than Light, or no window content yet, resolves to the "Dark" variant.
        string theme = content is not null && content.ActualTheme == ElementTheme.Light
            ? "Light"
            : "Dark";

        foreach (var dictionary in Microsoft.UI.Xaml.Application.Current.Resources.MergedDictionaries)
        {
            // Merged dictionaries are searched in order, so the first one defining the key for
            // this theme wins.
            if (dictionary.ThemeDictionaries.TryGetValue(theme, out var value) &&
                value is ResourceDictionary themed &&
                themed.ContainsKey(key))
            {
                return (Brush)themed[key];
            }
        }

        // Used when no merged dictionary has a theme variant of the key.
        return (Brush)Microsoft.UI.Xaml.Application.Current.Resources[key];
    }

    public static StackPanel Column(double spacing = 20) => new()
    {
        Spacing = spacing,
        HorizontalAlignment = HorizontalAlignment.Stretch
    };

    public static TextBlock Text(string text, string? style = null) => new()
    {
        Text = text,
        TextWrapping = TextWrapping.Wrap,
        Style = style is null ? null : (Style)Microsoft.UI.Xaml.Application.Current.Resources[style]
    };

    /// <summary>Page title with a secondary line under it.</summary>
    public static StackPanel Header(string title, string subtitle)
    {
        var panel = Column(4);
        panel.Children.Add(Text(title, "HeroTitleTextBlock"));
        // A null or empty subtitle adds no second line, so no spacing gap is left under the title.
        if (!string.IsNullOrEmpty(subtitle))
        {
            panel.Children.Add(Text(subtitle, "SubtleSubtitleTextBlock"));
        }
        return panel;
    }

    /// <summary>A small caption over a value.</summary>
    public static StackPanel Field(string label, string value)
    {
        var panel = Column(4);
        // Label must be non-null, since it is upper-cased before use.
        var caption = Text(label.ToUpperInvariant(), "LabelTextBlock");
        caption.FontSize = 10;
        panel.Children.Add(caption);
        // A null, empty or whitespace value shows an em dash, so the caption never sits over a
        // blank line.
        var valueText = Text(string.IsNullOrWhiteSpace(value) ? "—" : value);
        valueText.FontSize = 14;
        valueText.FontWeight = FontWeights.SemiBold;
        valueText.IsTextSelectionEnabled = true;
        panel.Children.Add(valueText);
        return panel;
    }

    /// <summary>Glyph badge + caption + value, the building block for data cards.</summary>
    public static AppCard Stat(string glyph, string label, string value)
    {
        var row = new Grid { ColumnSpacing = 14 };
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        // The default star column takes the remaining width after the auto-sized 40-pixel badge.
        row.ColumnDefinitions.Add(new());

        var badge = new Border
        {
            Width = 40,
            Height = 40,
            CornerRadius = new(11),
            Background = Brush("EidAccentSubtleBrush"),
            Child = new FontIcon { Glyph = glyph, FontSize = 18, Foreground = Brush("EidAccentBrush") }
        };
        row.Children.Add(badge);

        var field = Field(label, value);
        Grid.SetColumn(field, 1);
        row.Children.Add(field);

        return Card(row);
    }

    /// <summary>Wraps content in the standard card surface.</summary>
    public static AppCard Card(object content) => new() { Body = content };

    /// <summary>
    /// Vertical scroll viewer whose content stretches to the window width, with
    /// horizontal scrolling turned off. Content is symmetrically padded so cards
    /// never hug the window edge.
    /// </summary>
    public static ScrollViewer Scroll(StackPanel body)
    {
        // This changes the caller's panel: 28 on all four sides.
        body.Padding = new Thickness(28);

        return new ScrollViewer
        {
            Content = body,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollMode = ScrollMode.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
    }
}
