/*
 * Lets the user pick a PDF by file picker or drag-and-drop, choose a signer, enter a token PIN and
 * position a signature stamp on a scaled page preview. User input is forwarded to the
 * SignViewModel and its Placement child, and their property changes are copied back into the
 * controls. LayoutStamp sets _scale, and the drag handlers reuse it to turn pointer offsets into
 * page coordinates. The drag fields hold state from press to release. Subscriptions made in the
 * constructor are removed on Unloaded, which also disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;

using velsaRa.Application.Abstractions;
using velsaRa.Client.Controls;
using velsaRa.Client.Services;
using velsaRa.Presentation.ViewModels.Pages;
using velsaRa.Presentation.Services;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Extensions.DependencyInjection;

using Serilog;

using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI.Core;

using WinRT.Interop;

using ComException = System.Runtime.InteropServices.COMException;

namespace velsaRa.Client.Views.Pages;

public sealed partial class SignPage : Page
{
    /// <summary>
    /// Upper bounds for the preview size; LayoutStamp fits the scaled page within them.
    /// </summary>
    private const double PreviewMaxWidth = 520;
    private const double PreviewMaxHeight = 460;

    /// <summary>
    /// True while SyncSignerSelection writes SignerList.SelectedItem, so the SelectionChanged event
    /// this raises is not written back to the view model.
    /// </summary>
    private bool _syncingSelection;
    /// <summary>
    /// PointerId of the pointer dragging the stamp, or null when no drag is active; move and
    /// release events from other pointers are ignored.
    /// </summary>
    private uint? _dragPointer;
    /// <summary>
    /// The press position and the stamp frame at press time; each move is computed from these plus
    /// the total pointer offset, not from the previous move.
    /// </summary>
    private Point _dragOrigin;
    private StampFrame _dragStart;
    /// <summary>
    /// View units per page unit, as set by the most recent LayoutStamp call.
    /// </summary>
    private double _scale = 1;

    public SignViewModel ViewModel { get; } = App.Services.GetRequiredService<SignViewModel>();

    public SignPage()
    {
        InitializeComponent();

        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        // Placement is only subscribed if it is already set when the page is built.
        if (ViewModel.Placement is { } placement)
        {
            placement.PropertyChanged += OnPlacementPropertyChanged;
        }

        Loaded += (_, _) => SyncSignerSelection();
        // Removes both handlers and disposes the view model together with the page.
        Unloaded += (_, _) =>
        {
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            if (ViewModel.Placement is { } p)
            {
                p.PropertyChanged -= OnPlacementPropertyChanged;
            }

            ViewModel.Dispose();
        };
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The PIN goes from the box to the view model through OnTokenPinChanged. This handles the
        // reverse case, when the view model clears it. The length check skips a needless write
        // when the box is already empty.
        if (e.PropertyName == nameof(SignViewModel.TokenPin) && ViewModel.TokenPin.Length == 0
            && TokenPinBox.Password.Length > 0)
        {
            TokenPinBox.Password = string.Empty;
        }

        if (e.PropertyName == nameof(SignViewModel.SelectedChoice))
        {
            // Queued instead of run inline, so the list is updated after the current change
            // notification returns.
            DispatcherQueue.TryEnqueue(SyncSignerSelection);
        }
    }

    private void OnTokenPinChanged(object sender, RoutedEventArgs e)
        => ViewModel.TokenPin = TokenPinBox.Password;

    private void OnSignerSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_syncingSelection)
        {
            return;
        }

        // If the list reports no SignerChoice, the view model's choice is put back on the list
        // instead of being cleared.
        if (SignerList.SelectedItem is SignerChoice picked)
        {
            ViewModel.SelectedChoice = picked;
        }
        else
        {
            SyncSignerSelection();
        }
    }

    private void SyncSignerSelection()
    {
        // Returning early when both already match avoids raising another SelectionChanged.
        if (ReferenceEquals(SignerList.SelectedItem, ViewModel.SelectedChoice))
        {
            return;
        }

        _syncingSelection = true;
        try
        {
            SignerList.SelectedItem = ViewModel.SelectedChoice;
        }
        finally
        {
            _syncingSelection = false;
        }
    }

    /// <summary>
    /// As an async void handler, this method's outer catch stops exceptions from escaping; a pick
    /// or read failure is reported through RejectFile(false).
    /// </summary>
    private async void OnPickFileClick(object sender, RoutedEventArgs e)
    {
        try
        {
            StorageFile? file = null;

            var picker = new FileOpenPicker();
            // A desktop app must tie the picker to its window handle before showing it.
            InitializeWithWindow.Initialize(picker, App.WindowHandle);
            picker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
            picker.FileTypeFilter.Add(".pdf");

            try
            {
                file = await picker.PickSingleFileAsync();
            }
            catch (ComException ex)
            {
                // Win32 fallback
                LogPickFailure(ex);
                // If the WinRT picker throws a COMException, a Win32 dialog is shown instead. The
                // return stops the method from also reaching the picker result below.
                var path = Win32OpenFileDialog.PickPdf(App.WindowHandle);
                if (path is not null)
                {
                    await UseFileAsync(path, System.IO.Path.GetFileName(path));
                }
                return;
            }

            if (file is not null)
            {
                await UseFileAsync(file.Path, file.Name);
            }
        }
        catch (Exception ex)
        {
            LogPickFailure(ex);
            ViewModel.RejectFile(false);
        }
    }

    private static void LogPickFailure(Exception ex)
        => Log.Warning("PDF pick/read failed: {Type} 0x{HResult:X8} (inner {Inner})\n{Stack}",
            ex.GetType().FullName, ex.HResult, ex.InnerException?.GetType().FullName, ex.StackTrace);

    private async System.Threading.Tasks.Task UseFileAsync(string path, string name)
    {
        // The size is checked before reading. A file one byte over MaxPdfBytes is rejected with
        // RejectFile(true), and its bytes are never loaded.
        if (new System.IO.FileInfo(path).Length > PdfSigning.MaxPdfBytes)
        {
            ViewModel.RejectFile(true);
            return;
        }

        var bytes = await System.IO.File.ReadAllBytesAsync(path);
        ViewModel.Select(bytes, name);
    }

    private void OnDropZoneDragOver(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            return;
        }

        // Only storage items get the Copy operation and the highlight; any other data leaves the
        // drop unaccepted.
        e.AcceptedOperation = DataPackageOperation.Copy;
        DropZone.BorderBrush = PageLayout.Brush("EidAccentBrush");
        DropZone.Background = PageLayout.Brush("EidAccentMutedBrush");
    }

    private void OnDropZoneDragLeave(object sender, DragEventArgs e) => ResetDropZone();

    private void ResetDropZone()
    {
        DropZone.BorderBrush = PageLayout.Brush("EidCardStroke");
        DropZone.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
    }

    private async void OnDropZoneDrop(object sender, DragEventArgs e)
    {
        try
        {
            if (!e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                return;
            }

            var items = await e.DataView.GetStorageItemsAsync();
            // Only the first dropped item is used, and only if its extension is .pdf in any letter
            // case; anything else is ignored without a message.
            if (items.FirstOrDefault() is StorageFile file && file.FileType.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                await UseFileAsync(file.Path, file.Name);
            }
        }
        catch (Exception ex)
        {
            LogPickFailure(ex);
            ViewModel.RejectFile(false);
        }
        finally
        {
            // In finally, so the highlight is cleared after success, failure or an ignored drop.
            ResetDropZone();
        }
    }

    private void OnRevealClick(object sender, RoutedEventArgs e)
    {
        var path = ViewModel.SavedPath;
        // Does nothing if no file was saved or the file no longer exists.
        if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
        {
            return;
        }

        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo("explorer.exe")
            {
                UseShellExecute = false
            };
            // "/select," makes Explorer open the folder with the file highlighted. ArgumentList
            // passes the whole string as one argument, and any launch error is swallowed.
            psi.ArgumentList.Add($"/select,{path}");
            System.Diagnostics.Process.Start(psi)?.Dispose();
        }
        catch (Exception)
        {
        }
    }

    // =================================================================
    // Stamp placement on our own canvas
    // =================================================================

    private void OnPlacementPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only changes that affect the geometry or visibility of the preview trigger a relayout.
        if (e.PropertyName is nameof(StampPlacementViewModel.Frame)
            or nameof(StampPlacementViewModel.PageWidth)
            or nameof(StampPlacementViewModel.PageHeight)
            or nameof(StampPlacementViewModel.ShowPreview))
        {
            LayoutStamp();
        }
    }

    private void OnPlacementSizeChanged(object sender, SizeChangedEventArgs e) => LayoutStamp();

    private void LayoutStamp()
    {
        // Nothing is laid out until the placement has a positive page width and height.
        if (ViewModel.Placement is not { PageWidth: > 0, PageHeight: > 0 } stamp)
        {
            return;
        }

        // Leaves 2 units of the panel width as a margin. Before the first layout, ActualWidth is
        // 0, so PreviewMaxWidth is used.
        var available = PlacementPanel.ActualWidth > 0
            ? Math.Min(PreviewMaxWidth, PlacementPanel.ActualWidth - 2)
            : PreviewMaxWidth;
        _scale = StampGeometry.Scale(stamp.PageWidth, stamp.PageHeight, available, PreviewMaxHeight);

        // With _scale 0.8, a 595×842 page gives a 476×673.6 image and canvas.
        var width = stamp.PageWidth * _scale;
        var height = stamp.PageHeight * _scale;
        PageImage.Width = width;
        PageImage.Height = height;
        StampCanvas.Width = width;
        StampCanvas.Height = height;

        // The stamp frame is converted to canvas units using the page height and the same scale.
        var view = StampGeometry.ToView(stamp.Frame, stamp.PageHeight, _scale);
        StampBox.Width = view.Width;
        StampBox.Height = view.Height;
        Canvas.SetLeft(StampBox, view.Left);
        Canvas.SetTop(StampBox, view.Top);

        // Inner sizes follow the box height. A box 50 high gets padding 5 and a 36×36 QR, and
        // padding never drops below 2.
        StampContent.Padding = new Thickness(Math.Max(view.Height * 0.1, 2));
        StampQr.Width = StampQr.Height = view.Height * 0.72;
        // Shows today's local date in invariant yyyy-MM-dd form, refreshed on each layout.
        StampDate.Text = DateTimeOffset.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }

    private void OnStampPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (ViewModel.Placement is not { } stamp)
        {
            return;
        }

        _dragPointer = e.Pointer.PointerId;
        _dragOrigin = e.GetCurrentPoint(StampCanvas).Position;
        _dragStart = stamp.Frame;
        // Capturing the pointer keeps move events coming when it leaves the box. Focus lets the
        // box take arrow keys.
        StampBox.CapturePointer(e.Pointer);
        StampBox.Focus(FocusState.Pointer);
        e.Handled = true;
    }

    private void OnStampPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_dragPointer != e.Pointer.PointerId || ViewModel.Placement is not { } stamp)
        {
            return;
        }

        var point = e.GetCurrentPoint(StampCanvas).Position;
        // New left = start left + (pointer X − press X). With start left 100, press at 120 and
        // pointer now at 150, the box goes to 130. FromView converts this back to page units.
        var start = StampGeometry.ToView(_dragStart, stamp.PageHeight, _scale);
        stamp.MoveTo(StampGeometry.FromView(
            start.Left + point.X - _dragOrigin.X,
            start.Top + point.Y - _dragOrigin.Y,
            _dragStart, stamp.PageWidth, stamp.PageHeight, _scale));
        e.Handled = true;
    }

    private void OnStampPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (_dragPointer != e.Pointer.PointerId)
        {
            return;
        }

        // Clearing the drag state makes any further moves from this pointer ignored.
        _dragPointer = null;
        StampBox.ReleasePointerCapture(e.Pointer);
    }

    private void OnStampKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (ViewModel.Placement is not { } stamp)
        {
            return;
        }

        // Each arrow press moves the stamp by 10 with Shift held, otherwise by 1.
        var step = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift)
            .HasFlag(CoreVirtualKeyStates.Down) ? 10 : 1;  // Shift = 10

        switch (e.Key)
        {
            // Up passes a positive y and Down a negative y to Nudge.
            case VirtualKey.Up:
                stamp.Nudge(0, step);
                break;
            case VirtualKey.Down:
                stamp.Nudge(0, -step);
                break;
            case VirtualKey.Left:
                stamp.Nudge(-step, 0);
                break;
            case VirtualKey.Right:
                stamp.Nudge(step, 0);
                break;
            default:
                // Other keys return without setting Handled, so they keep routing.
                return;
        }

        e.Handled = true;
    }
}
