/*
 * Negates a bound bool in both directions for two-way bindings.
 */
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// True -> False, False/null -> True (enable/disable and IsChecked bindings).
/// </summary>
public sealed class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return value is not true;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        // Negation is its own inverse, so ConvertBack reuses Convert; null reads back as true.
        return Convert(value, targetType, parameter, language);
    }
}
