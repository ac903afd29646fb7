/*
 * Turns PNG bytes into a BitmapImage for one-way binding. The image is returned empty at once, and
 * LoadAsync finishes decoding into it later.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace velsaRa.Client.Converters;

/// <summary>
/// PNG bytes -> an image source that fills in once decoded; null or empty -> no image.
/// </summary>
public sealed class PngBytesToImageConverter : IValueConverter
{
    public object? Convert(object value, System.Type targetType, object parameter, string language)
    {
        // Anything other than a non-empty byte array, null included, yields no image.
        if (value is not byte[] { Length: > 0 } png)
        {
            return null;
        }

        var image = new BitmapImage();
        _ = LoadAsync(image, png);
        return image;
    }

    private static async Task LoadAsync(BitmapImage image, byte[] png)
    {
        using var stream = new InMemoryRandomAccessStream();
        await stream.WriteAsync(png.AsBuffer());
        // Writing leaves the stream positioned at its end, so rewinding lets the decoder read from
        // the first byte.
        stream.Seek(0);
        await image.SetSourceAsync(stream);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        throw new System.NotSupportedException();
    }
}
