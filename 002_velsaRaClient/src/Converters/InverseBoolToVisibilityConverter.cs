/*
 * Maps a bound bool to Visibility with the sense reversed, hiding an element when the value is
 * true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// True -> Collapsed, False/null -> Visible.
/// </summary>
public sealed class InverseBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return value is true ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        // Any Visibility other than Visible reads back as true; a non-Visibility value gives
        // false.
        return value is Visibility visibility && visibility != Visibility.Visible;
    }
}
