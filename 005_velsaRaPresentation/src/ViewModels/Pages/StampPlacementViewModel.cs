using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using velsaRa.Application.Abstractions;
using velsaRa.Domain.Pades;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// Backs the stamp-placement picker: one page of a PDF to be signed, with a movable stamp rectangle
/// over it. It asks the signing service for placement suggestions, keeps a single user rectangle, and
/// shows whether the placement that rectangle would produce overlaps visible content or is too small
/// to sign with.
/// </summary>
public sealed partial class StampPlacementViewModel : ObservableObject
{
    /// <summary>Width, in device pixels, of the rendered PDF page (height follows the page's aspect).</summary>
    public const uint PixelWidth = 1200;

    private readonly IEidPades _pades;
    private readonly IPdfPageRenderer _renderer;
    private readonly IUiDispatcher _ui;
    private readonly ILocalizationService _l10n;
    /// <summary>How long a placement must settle before its overlap status is recomputed.</summary>
    private readonly TimeSpan _checkDelay;
    private byte[]? _pdf;
    private StampFrame? _suggested;
    private int _generation;
    private CancellationTokenSource? _checkCts;

    public StampPlacementViewModel(
        IEidPades pades,
        IPdfPageRenderer renderer,
        IUiDispatcher ui,
        ILocalizationService l10n,
        TimeSpan? checkDelay = null)
    {
        _pades = pades;
        _renderer = renderer;
        _ui = ui;
        _l10n = l10n;
        _checkDelay = checkDelay ?? TimeSpan.FromMilliseconds(250);
        _l10n.CultureChanged += (_, _) => RefreshLabels();
        RefreshLabels();
    }

    #region Notifying state

    /// <summary>Where the picker is in its lifecycle.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsLoading), nameof(IsReady), nameof(IsVisible),
        nameof(ShowPreview), nameof(ShowPreviewFailed), nameof(ShowTooSmall), nameof(ShowReset),
        nameof(ShowOverlap))]
    private StampPlacementState _state = StampPlacementState.Idle;

    [ObservableProperty] private double _pageWidth;
    [ObservableProperty] private double _pageHeight;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PositionText))]
    private StampFrame _frame;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowPreview), nameof(ShowPreviewFailed))]
    private byte[]? _imagePng;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowPreview), nameof(ShowPreviewFailed))]
    private bool _rendered;

    [ObservableProperty,
        NotifyPropertyChangedFor(nameof(ShowPreview), nameof(ShowPreviewFailed), nameof(ShowTooSmall),
            nameof(ShowReset), nameof(ShowOverlap), nameof(BlocksSigning))]
    private bool _tooSmall;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowOverlap))]
    private bool _overlaps;

    /// <summary>
    /// BlocksSigning depends on State and TooSmall, so a change to either raises BlockingChanged.
    /// </summary>
    partial void OnStateChanged(StampPlacementState value) => BlockingChanged?.Invoke(this, EventArgs.Empty);

    partial void OnTooSmallChanged(bool value) => BlockingChanged?.Invoke(this, EventArgs.Empty);

    #endregion

    #region Paging

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanGoBack), nameof(CanGoForward),
        nameof(PageText), nameof(PositionText))]
    private int _page = 1;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanGoForward), nameof(PageText), nameof(HasPages))]
    private int _pageCount = 1;

    public bool HasPages => PageCount > 1;
    public bool CanGoBack => Page > 1;
    public bool CanGoForward => Page < PageCount;

    #endregion

    #region View state

    public bool IsLoading => State == StampPlacementState.Loading;
    public bool IsReady => State == StampPlacementState.Ready;

    public bool IsVisible => State is StampPlacementState.Loading or StampPlacementState.Ready;

    /// <summary>Automatic placement had nowhere it fits — manual placement required.</summary>
    public bool ShowTooSmall => IsReady && TooSmall;

    /// <summary>
    /// Rendered separates "not rendered yet" from "rendered without an image", so a load in
    /// progress never shows the failure message.
    /// </summary>
    public bool ShowPreview => IsReady && !TooSmall && ImagePng is not null;

    /// <summary>Preview unavailable, but placement stays available over a blank page.</summary>
    public bool ShowPreviewFailed => IsReady && !TooSmall && Rendered && ImagePng is null;

    public bool ShowReset => IsReady && !TooSmall;

    public bool ShowOverlap => IsReady && !TooSmall && Overlaps;

    #endregion

    #region Outputs

    [ObservableProperty] private string _titleLabel = string.Empty;
    [ObservableProperty] private string _hintLabel = string.Empty;
    [ObservableProperty] private string _loadingLabel = string.Empty;
    [ObservableProperty] private string _resetLabel = string.Empty;
    [ObservableProperty] private string _overlapLabel = string.Empty;
    [ObservableProperty] private string _tooSmallLabel = string.Empty;
    [ObservableProperty] private string _previewFailedLabel = string.Empty;
    [ObservableProperty] private string _prevPageLabel = string.Empty;
    [ObservableProperty] private string _nextPageLabel = string.Empty;
    [ObservableProperty] private string _stampLabel = string.Empty;
    [ObservableProperty] private string _signerName = string.Empty;

    /// <summary>Current page and page count, as text in the localized page format.</summary>
    public string PageText => Format(_l10n.GetString("Sign_Placement_Page_Format"), Page, PageCount);

    /// <summary>Current page and rectangle position in millimetres, as text in the localized position format.</summary>
    public string PositionText => Format(_l10n.GetString("Sign_Placement_Position_Format"), Page,
        StampGeometry.Millimetres(Frame.X), StampGeometry.Millimetres(Frame.Y));

    /// <summary>
    /// The placement the current rectangle would apply, as the signing step expects it; <c>null</c>
    /// outside <see cref="StampPlacementState.Ready"/> or while it is too small to sign with.
    /// </summary>
    public PadesAppearance? Chosen => State != StampPlacementState.Ready || TooSmall
        ? null
        : new PadesAppearance(Page, Frame.X, Frame.Y, Frame.Width, Frame.Height, true);

    /// <summary>
    /// Whether the Sign action must stay disabled: the page is ready but automatic placement has no
    /// usable location.
    /// </summary>
    public bool BlocksSigning => State == StampPlacementState.Ready && TooSmall;

    #endregion

    /// <summary>Fires when <see cref="BlocksSigning"/> may have changed.</summary>
    public event EventHandler? BlockingChanged;

    #region Loading

    /// <summary>
    /// Loads the document to place on: suggests a placement and renders its page, or goes
    /// unavailable when no suggestion can be made (no preview and signing blocked).
    /// </summary>
    public Task LoadAsync(byte[]? pdf)
    {
        // Every load or page change bumps the generation; async work started for an older
        // generation drops its results, so a slow suggestion or render never overwrites a newer
        // document or page.
        int gen = ++_generation;
        // A pending overlap check belongs to the previous document or page, so it is cancelled
        // before anything changes.
        _checkCts?.Cancel();
        _pdf = pdf;
        _suggested = null;
        TooSmall = false;
        Overlaps = false;
        ImagePng = null;
        Rendered = false;

        if (pdf is null)
            State = StampPlacementState.Idle;
        else
        {
            State = StampPlacementState.Loading;
            // Suggest runs synchronously, so it goes to a worker thread; the caller can await the
            // returned task to know when the load finished.
            return Task.Run(async () =>
            {
                var result = PdfStamp.Suggest(_pades, pdf, 0);
                if (gen != _generation)
                    return;

                if (result is { IsSuccess: true, Value: { } suggestion })
                    await ApplyAsync(gen, pdf, suggestion).ConfigureAwait(false);
                else
                    _ui.Post(() =>
                    {
                        // Checked again on the UI thread, because another load can start between
                        // posting and running.
                        if (gen == _generation)
                            State = StampPlacementState.Unavailable;
                    });
            });
        }

        return Task.CompletedTask;
    }

    #endregion

    #region Commands

    [RelayCommand]
    private Task PreviousPage() => GoToAsync(Page - 1);

    [RelayCommand]
    private Task NextPage() => GoToAsync(Page + 1);

    [RelayCommand]
    private void Reset()
    {
        if (_suggested is not { } s || s == Frame)
            return;

        Frame = s;
        ScheduleOverlapCheck();
    }

    #endregion

    #region Public API

    /// <summary>Shows another page of the loaded document with that page's own suggestion.</summary>
    public Task GoToAsync(int page)
    {
        // Navigation starts only from Ready, so it never overlaps a load in progress; out-of-range
        // and same-page requests do nothing.
        if (_pdf is not { } pdf || page < 1 || page > PageCount || page == Page || !IsReady)
            return Task.CompletedTask;

        int gen = ++_generation;
        _checkCts?.Cancel();
        return Task.Run(async () =>
        {
            var result = PdfStamp.Suggest(_pades, pdf, page);
            if (gen != _generation)
                return;

            if (result is { IsSuccess: true, Value: { } suggestion })
                await ApplyAsync(gen, pdf, suggestion).ConfigureAwait(false);
            else
                await ShowTooSmallAsync(gen, pdf, page).ConfigureAwait(false);
        });
    }

    /// <summary>Moves the rectangle to <paramref name="frame"/>, clamped inside the page; rechecks overlaps.</summary>
    public void MoveTo(StampFrame frame)
    {
        StampFrame clamped = StampGeometry.Clamped(frame, PageWidth, PageHeight);
        // An unchanged rectangle skips the overlap recheck.
        if (clamped == Frame)
            return;

        Frame = clamped;
        ScheduleOverlapCheck();
    }

    /// <summary>Nudges the rectangle by an offset in device pixels (keyboard support); rechecks overlaps.</summary>
    public void Nudge(double dx, double dy) => MoveTo(StampGeometry.Nudged(Frame, dx, dy, PageWidth, PageHeight));

    #endregion

    #region Internals

    private async Task ApplyAsync(int gen, byte[] pdf, PadesSuggestion s)
    {
        // Clamped to the page size the suggestion reports, so the starting rectangle lies inside
        // that page.
        StampFrame suggested = StampGeometry.Clamped(
            new StampFrame(s.Placement.X, s.Placement.Y, s.Placement.Width, s.Placement.Height),
            s.PageWidth, s.PageHeight);
        // Placement pages are 1-based and the renderer takes a 0-based index: page 1 renders index
        // 0.
        byte[] png = await _renderer.RenderPngAsync(pdf, s.Placement.Page - 1, PixelWidth).ConfigureAwait(false);
        _ui.Post(() =>
        {
            if (gen != _generation)
                return;

            // Kept at least 1, so paging and the page text stay consistent even if the suggestion
            // reports no pages.
            PageCount = Math.Max(s.PageCount, 1);
            Page = s.Placement.Page;
            PageWidth = s.PageWidth;
            PageHeight = s.PageHeight;
            _suggested = suggested;
            Frame = suggested;
            // Too small is decided from the clamped rectangle, so a suggestion that only fits
            // after clamping still blocks signing.
            TooSmall = !StampGeometry.Fits(suggested, s.PageWidth, s.PageHeight);
            // Overlapping visible content is informational, not a blocker.
            Overlaps = s.Placement.Status == PadesPlacementStatus.PlacementOverlapsVisibleContent;
            ImagePng = png;
            Rendered = true;
            // State is set last, so the flags that depend on it are raised once the frame, image
            // and page data are already in place.
            State = StampPlacementState.Ready;
        });
    }

    private async Task ShowTooSmallAsync(int gen, byte[] pdf, int page)
    {
        // Same 1-based to 0-based page conversion as in ApplyAsync.
        byte[] png = await _renderer.RenderPngAsync(pdf, page - 1, PixelWidth).ConfigureAwait(false);
        _ui.Post(() =>
        {
            if (gen != _generation)
                return;

            Page = page;
            TooSmall = true;
            Overlaps = false;
            ImagePng = png;
            Rendered = true;
            State = StampPlacementState.Ready;
        });
    }

    /// <summary>Recomputes overlap status for the chosen placement once dragging settles.</summary>
    private void ScheduleOverlapCheck()
    {
        _checkCts?.Cancel();
        // No check runs without a document or while Chosen is null, which covers not ready and too
        // small.
        if (_pdf is not { } pdf || Chosen is not { } appearance)
            return;

        // The closure captures this source rather than the field, so a later check replacing the
        // field cannot revive or cancel-test the wrong one.
        var cts = new CancellationTokenSource();
        _checkCts = cts;
        _ = Task.Run(async () =>
        {
            // The delay acts as a debounce: each move cancels the previous wait, so only the last
            // settled placement is checked.
            try { await Task.Delay(_checkDelay, cts.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }

            var result = _pades.SuggestPlacement(pdf, appearance);
            // SuggestPlacement takes no token, so cancellation is tested again once it returns.
            if (cts.IsCancellationRequested || result.IsFailure)
                return;

            _ui.Post(() =>
            {
                // Applied only if no newer check was scheduled and the current placement still
                // equals the one that was checked.
                if (!cts.IsCancellationRequested && Chosen == appearance)
                    Overlaps = result.Value.Placement.Status == PadesPlacementStatus.PlacementOverlapsVisibleContent;
            });
        });
    }

    private void RefreshLabels()
    {
        TitleLabel = _l10n.GetString("Sign_Placement_Title");
        HintLabel = _l10n.GetString("Sign_Placement_Hint");
        LoadingLabel = _l10n.GetString("Sign_Placement_Loading");
        ResetLabel = _l10n.GetString("Sign_Placement_Reset");
        OverlapLabel = _l10n.GetString("Sign_Placement_Overlap");
        TooSmallLabel = _l10n.GetString("Sign_Placement_TooSmall");
        PreviewFailedLabel = _l10n.GetString("Sign_Placement_PreviewFailed");
        PrevPageLabel = _l10n.GetString("Sign_Placement_PrevPage");
        NextPageLabel = _l10n.GetString("Sign_Placement_NextPage");
        StampLabel = _l10n.GetString("Sign_Placement_Stamp");
        // Both texts read their localized format on every get, so they must be re-raised when the
        // culture changes.
        OnPropertyChanged(nameof(PageText));
        OnPropertyChanged(nameof(PositionText));
    }

    /// <summary>
    /// Replaces only the exact placeholders {0}, {1}, … with invariant digits; other braces stay as
    /// they are, and unused arguments are ignored. Example: "{0} / {1}" with 2 and 5 gives "2 / 5".
    /// </summary>
    public static string Format(string template, params int[] args)
    {
        ArgumentNullException.ThrowIfNull(template);
        ArgumentNullException.ThrowIfNull(args);
        for (int i = 0; i < args.Length; i++)
            template = template.Replace("{" + i.ToString(CultureInfo.InvariantCulture) + "}",
                args[i].ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
        return template;
    }

    #endregion
}
