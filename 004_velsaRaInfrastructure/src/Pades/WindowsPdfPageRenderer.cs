/*
 * Copies the PDF bytes into an in-memory WinRT stream, loads it as a document, renders the one
 * requested page scaled to the given pixel width into a second in-memory stream, and reads those
 * bytes back into an array. Cancellation passes through to the caller as an exception instead of
 * becoming null.
 */
using velsaRa.Application.Abstractions;
using Microsoft.Extensions.Logging;
using Windows.Data.Pdf;
using Windows.Storage.Streams;

namespace velsaRa.Infrastructure.Pades;

/// <summary>
/// Renders a PDF page to PNG for the pre-sign preview, using the WinRT PDF renderer. A render failure is logged
/// and returns null, because the preview is cosmetic and never fatal.
/// </summary>
public sealed class WindowsPdfPageRenderer : IPdfPageRenderer
{
    private readonly ILogger<WindowsPdfPageRenderer> _logger;

    public WindowsPdfPageRenderer(ILogger<WindowsPdfPageRenderer> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<byte[]?> RenderPngAsync(byte[] pdf, int pageIndex, uint pixelWidth, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        try
        {
            using var source = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(source.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(pdf);
                await writer.StoreAsync().AsTask(ct).ConfigureAwait(false);
                await writer.FlushAsync().AsTask(ct).ConfigureAwait(false);
                // Detaching keeps the writer's disposal from closing the source stream, which the
                // document loader still needs to read.
                writer.DetachStream();
            }
            var document = await PdfDocument.LoadFromStreamAsync(source).AsTask(ct).ConfigureAwait(false);
            // An out-of-range page index gives null without a log entry, unlike a render error.
            if (pageIndex < 0 || pageIndex >= (int)document.PageCount)
            {
                return null;
            }
            using var page = document.GetPage((uint)pageIndex);
            using var output = new InMemoryRandomAccessStream();
            await page.RenderToStreamAsync(output, new PdfPageRenderOptions { DestinationWidth = pixelWidth }).AsTask(ct).ConfigureAwait(false);
            var bytes = new byte[output.Size];
            using var reader = new DataReader(output.GetInputStreamAt(0));
            await reader.LoadAsync((uint)output.Size).AsTask(ct).ConfigureAwait(false);
            reader.ReadBytes(bytes);
            return bytes;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only the exception type and HResult are logged, which is enough to tell WinRT error
            // codes apart.
            _logger.LogWarning("PDF page preview failed: {Type} 0x{HResult:X8}", ex.GetType().Name, ex.HResult);
            return null;
        }
    }
}
