using velsaRa.Client.Controls;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// True -> accent stroke (the selected choice), False/null -> the card stroke.
/// </summary>
public sealed class SelectedStrokeBrushConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return PageLayout.Brush(value is true ? "EidAccentBrush" : "EidCardStroke");
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
