using System.IO;

namespace velsaRa.Client.Services;

/// <summary>
/// The validator page shipped with the app (output folder <c>PdfValidator\</c>), served to the
/// hidden WebView2 by <see cref="WebView2PdfSignatureVerifier"/>.
/// </summary>
internal static class PdfValidatorAssets
{
    private static readonly string PagePath = Path.Combine(AppContext.BaseDirectory, "PdfValidator", "index.html");

    /// <summary>The page's HTML, or null when it is missing or unreadable.</summary>
    public static string? Page()
    {
        try
        {
            return File.ReadAllText(PagePath);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
