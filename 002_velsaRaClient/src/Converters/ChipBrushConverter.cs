/*
 * Picks a brush for one part of a status chip from a bool. The parameter string chooses
 * foreground, bubble or background, and true selects the highlighted look.
 */
using velsaRa.Client.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Colors = Microsoft.UI.Colors;

namespace velsaRa.Client.Converters;

/// <summary>
/// Status-chip colors. Parameter selects the part:
/// "Foreground" (white vs text color), "Bubble" (translucent white vs card
/// background), default = chip background (brand vs muted).
/// </summary>
public sealed class ChipBrushConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        bool on = value is true;
        // A non-string or unknown parameter falls to the background case; only a boxed true counts
        // as on, so null and false give the off brushes.
        return (parameter as string) switch
        {
            "Foreground" => on ? new SolidColorBrush(Colors.White)
                               : PageLayout.Brush("EidTextForeground"),
            "Bubble" => on ? new SolidColorBrush(Colors.White) { Opacity = 0.25 }
                           : PageLayout.Brush("EidCardBackground"),
            _ => on ? new SolidColorBrush((Windows.UI.Color)Microsoft.UI.Xaml.Application.Current.Resources["Brand700"])
                    : Muted(),
        };
    }

    /// <summary>
    /// Copies the muted color into a new brush, so setting Opacity leaves the shared resource brush
    /// unchanged; a missing or non-solid resource falls back to gray.
    /// </summary>
    private static SolidColorBrush Muted()
    {
        var color = (PageLayout.Brush("EidMutedForeground") as SolidColorBrush)?.Color ?? Colors.Gray;
        return new SolidColorBrush(color) { Opacity = 0.4 };
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
