using velsaRa.Client.Controls;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// Status variant string -> theme brush: "OK" success, "Bad" danger, "Warn" warning, "Accent" accent; "Idle", empty
/// and anything else muted.
/// </summary>
public sealed class StatusVariantBrushConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return BrushFor(value as string);
    }

    /// <summary>The brush for a variant, for pages built in code.</summary>
    public static Microsoft.UI.Xaml.Media.Brush BrushFor(string? variant)
    {
        return PageLayout.Brush(variant switch
        {
            "OK" => "EidSuccessBrush",
            "Bad" => "EidDangerBrush",
            "Warn" => "EidWarningBrush",
            "Accent" => "EidAccentBrush",
            _ => "EidMutedForeground",
        });
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
