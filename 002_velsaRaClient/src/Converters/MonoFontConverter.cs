/*
 * Switches a text element between a monospace font and the default XAML font from a bound bool.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace velsaRa.Client.Converters;

/// <summary>
/// True -> monospace code font, otherwise the default XAML font.
/// </summary>
public sealed class MonoFontConverter : IValueConverter
{
    /// <summary>
    /// Built once and shared by every conversion; the comma list gives fallbacks in order when a
    /// font is not installed.
    /// </summary>
    private static readonly FontFamily Mono = new("Cascadia Code, Consolas, monospace");

    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return value is true
            ? Mono
            : FontFamily.XamlAutoFontFamily;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
