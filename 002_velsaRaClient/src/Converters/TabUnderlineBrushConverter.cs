/*
 * Picks a tab's underline brush: only a boxed true gets the accent brush, and any other value gets
 * a new transparent brush on each call. Converting back throws.
 */
using velsaRa.Client.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace velsaRa.Client.Converters;

/// <summary>
/// True (the tab shown) -> accent underline, False/null -> no underline.
/// </summary>
public sealed class TabUnderlineBrushConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return value is true ? PageLayout.Brush("EidAccentBrush") : new SolidColorBrush(Microsoft.UI.Colors.Transparent);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
