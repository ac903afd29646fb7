/*
 * Shows an element only when a bound int equals zero.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// Zero -> Visible, non-zero -> Collapsed.
/// </summary>
public sealed class IntZeroToVisibilityConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        // The value must be a boxed int: null, a long zero or any other type gives Collapsed.
        return value is int count && count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
