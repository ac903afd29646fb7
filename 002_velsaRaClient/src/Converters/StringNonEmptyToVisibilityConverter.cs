/*
 * Shows an element only when a bound string has text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// Non-empty string -> Visible, empty/null -> Collapsed.
/// </summary>
public sealed class StringNonEmptyToVisibilityConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        // A non-string value becomes null and is collapsed; whitespace such as " " counts as text
        // and stays visible.
        return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
