using System.Globalization;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Converters;

/// <summary>
/// Source string's UTF-16 char at the integer index given as parameter;
/// empty when the value, index or parameter is missing or out of range.
/// </summary>
public sealed class CharAtConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        // The parameter arrives as a string from XAML, or possibly boxed, hence the ToString and
        // invariant parse below.
        if (value is not string text || string.IsNullOrEmpty(text) || parameter is null)
        {
            return string.Empty;
        }

        if (!int.TryParse(parameter.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
        {
            return string.Empty;
        }

        // The index counts UTF-16 code units, so a surrogate pair yields half a character.
        return index < 0 || index >= text.Length ? string.Empty : text[index].ToString(CultureInfo.InvariantCulture);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
