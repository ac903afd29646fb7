/*
 * Maps a bound value to Visibility and back, so a bool property can show or hide an element in
 * XAML.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// True -> Visible, False/null -> Collapsed.
/// </summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return value is true ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        // Only Visible reads back as true; Collapsed or any non-Visibility value gives false.
        return value is Visibility visibility && visibility == Visibility.Visible;
    }
}
