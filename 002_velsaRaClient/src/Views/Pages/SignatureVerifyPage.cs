/*
 * Lets the user pick a PDF, either with a file picker or by dragging it onto the page. It reads
 * the file's size and up to its first 1024 bytes, then passes these to the view model along with a
 * function that reads the whole file later. Both ways in end at CheckAsync. Read failures are
 * logged and reported to the view model as unreadable instead of being thrown. If the picker
 * raises a COMException, a Win32 open-file dialog is tried instead.
 */
#pragma warning disable CA1416


using System.Runtime.InteropServices;

using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.System;

using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Serilog;

using WinRT.Interop;

namespace velsaRa.Client.Views.Pages;

public sealed partial class SignatureVerifyPage : Page
{
    #region Properties

    public SignatureVerifyViewModel ViewModel { get; }

    #endregion

    #region Constructors

    public SignatureVerifyPage()
    {
        // The verifier gets a lambda, so EngineHost is read each time the verifier calls it, not
        // here, before InitializeComponent has run.
        ViewModel = new SignatureVerifyViewModel(
            App.Services.GetRequiredService<ILocalizationService>(),
            new Services.WebView2PdfSignatureVerifier(() => EngineHost));

        InitializeComponent();

        // Dispose the ViewModel when the page leaves the tree.
        Unloaded += (_, _) => ViewModel.Dispose();
    }

    #endregion

    #region Methods

    private async void OnPickFileClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            // A picker in a desktop app must be bound to its owner window handle before it is
            // shown.
            InitializeWithWindow.Initialize(picker, App.WindowHandle);
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
            picker.FileTypeFilter.Add(".pdf");
            StorageFile? file;
            try
            {
                file = await picker.PickSingleFileAsync();
            }
            catch (COMException ex)
            {
                // Falls back to the Win32 dialog, and the return skips the StorageFile path below,
                // so one pick leads to at most one check.
                LogFailure(ex);
                var path = Services.Win32OpenFileDialog.PickPdf(App.WindowHandle);
                if (path is not null)
                {
                    await CheckAsync(path, Path.GetFileName(path));
                }

                return;
            }

            if (file is not null)
            {
                await CheckAsync(file.Path, file.Name);
            }
        }
        catch (Exception ex)
        {
            LogFailure(ex);
            ViewModel.RejectFile(null, Domain.SignatureVerify.VerifyError.Unreadable);
        }
    }

    private async Task CheckAsync(string path, string name)
    {
        long size;
        byte[] head;
        try
        {
            size = new FileInfo(path).Length;
            await using var stream = File.OpenRead(path);
            // The buffer length is the smaller of 1024 and the file size: a 300-byte file gives a
            // 300-byte head, and an empty file gives a zero-length array. The cap keeps the int
            // cast in range.
            head = new byte[(int)Math.Min(1024L, size)];
            await stream.ReadExactlyAsync(head);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            LogFailure(ex);
            ViewModel.RejectFile(name, Domain.SignatureVerify.VerifyError.Unreadable);
            return;
        }

        // The full file is read only if the view model calls this delegate, which passes on its
        // cancellation token.
        await ViewModel.CheckAsync(name, size, head, ct => File.ReadAllBytesAsync(path, ct));
    }

    private static void LogFailure(Exception ex)
    {
        Log.Warning(
            "Signature verify: file pick/read failed: {Type} 0x{HResult:X8}\n{Stack}",
            ex.GetType().FullName,
            ex.HResult,
            ex.StackTrace);
    }

    private void OnDropZoneDragOver(object sender, DragEventArgs e)
    {
        // Returning early leaves AcceptedOperation at its default, so the drop is refused and no
        // highlight is shown.
        if (!ViewModel.CanPick || !e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            return;
        }

        e.AcceptedOperation = DataPackageOperation.Copy;
        DropZone.BorderBrush = Controls.PageLayout.Brush("EidAccentBrush");
        DropZone.Background = Controls.PageLayout.Brush("EidAccentMutedBrush");
    }

    private void OnDropZoneDragLeave(object sender, DragEventArgs e) => ResetDropZone();

    /// <summary>Restores the resting drop-zone look.</summary>
    private void ResetDropZone()
    {
        DropZone.BorderBrush = Controls.PageLayout.Brush("EidCardStroke");
        DropZone.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
            Microsoft.UI.Colors.Transparent);
    }

    private async void OnDropZoneDrop(object sender, DragEventArgs e)
    {
        // Resets first, so the highlight clears even when the drop is then ignored or fails.
        ResetDropZone();
        try
        {
            if (!ViewModel.CanPick || !e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                return;
            }

            var items = await e.DataView.GetStorageItemsAsync();
            // Only the first dropped item is used, and only if it is a file. Folders and any
            // further items are ignored.
            if (items.Count > 0 && items[0] is StorageFile file)
            {
                await CheckAsync(file.Path, file.Name);
            }
        }
        catch (Exception ex)
        {
            LogFailure(ex);
            ViewModel.RejectFile(null, Domain.SignatureVerify.VerifyError.Unreadable);
        }
    }

    private async void OnRegistryClick(object sender, RoutedEventArgs e)
    {
        // Does nothing unless the registry URL parses as an absolute URI and starts, by ordinal
        // comparison, with the expected verify prefix.
        if (!Uri.TryCreate(ViewModel.RegistryUrl, UriKind.Absolute, out var uri) ||
            !ViewModel.RegistryUrl.StartsWith("https://ca.velsara.mn/verify/", StringComparison.Ordinal))
        {
            return;
        }

        try
        {
            await Launcher.LaunchUriAsync(uri);
        }
        catch (Exception ex)
        {
            // A failed launch is only logged; the page shows nothing.
            LogFailure(ex);
        }
    }

    #endregion
}
