/*
 * Picks a tab label's brush: only a boxed true selects the accent brush, and any other value
 * selects the muted one. Converting back throws.
 */
using velsaRa.Client.Controls;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// True (the tab shown) -> accent text, False/null -> muted text.
/// </summary>
public sealed class TabForegroundBrushConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return PageLayout.Brush(value is true ? "EidAccentBrush" : "EidMutedForeground");
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
