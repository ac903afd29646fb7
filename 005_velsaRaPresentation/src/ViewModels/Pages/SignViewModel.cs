/*
 * Drives the sign page as a small state machine over SignPhase. Selecting a PDF moves to Idle, and
 * the computed CanStartPhone and CanTokenSign flags decide when signing may begin. The constructor
 * subscribes to culture, session and stamp-placement events and starts the first signer load;
 * Dispose must run to remove those handlers and cancel any running sign. Each observable field
 * names in NotifyPropertyChangedFor the computed flags that read it, so bindings recompute them
 * when it changes. Labels are plain getters over the localization service, so one empty-name
 * notification refreshes them all.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Options;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Configuration;
using velsaRa.Domain.Certificates;
using velsaRa.Domain.Org;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>Where the sign page is: choosing, sending the digest, waiting for the phone, finishing, done or failed.</summary>
public enum SignPhase { Idle, Uploading, Waiting, Completing, Completed, Error }

/// <summary>
/// The sign page: choose a PDF, place the visible stamp, choose as whom to sign, then sign on the
/// phone (the portal signs once the person approves) or with the token, save the signed copy and
/// register it with the portal. Registrations the portal did not take wait in
/// <see cref="PendingRegistrations"/> for a retry.
/// </summary>
public sealed partial class SignViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _l10n;
    private readonly IEidPades _pades;
    private readonly IPdfDigestSigningService _digest;
    private readonly ISignedPdfStore _store;
    private readonly ICitizenCertificateService _certs;
    private readonly IOrgService _orgs;
    private readonly IWebSessionStore _sessions;
    private readonly ITokenRegistry _tokens;
    private readonly ITokenPdfSigner _tokenSigner;
    private readonly IDesktopActivityLog _activity;
    private readonly PendingRegistrations _pending;
    private readonly INavigationService? _navigation;
    /// <summary>
    /// The handlers are kept in fields so Dispose can unsubscribe the same delegate instances.
    /// </summary>
    private readonly EventHandler<CultureInfo> _onCulture;
    private readonly EventHandler<Domain.Auth.WebSession?> _onSession;

    /// <summary>
    /// The selected PDF's bytes; Select sets them and ClearFile drops them.
    /// </summary>
    private byte[]? _pdf;
    /// <summary>
    /// The current signing run's cancellation source; Cancel, ClearFile and Dispose cancel it, and
    /// it may be null.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Read by Retry to choose between restarting the phone flow and returning to the PIN form.
    /// </summary>
    private bool _lastWasPhone;
    /// <summary>
    /// These three are refilled by LoadSignersAsync on each rebuild.
    /// </summary>
    private IReadOnlyList<CitizenCertificate> _certificates = [];
    private IReadOnlyList<OrgListItem> _orgList = [];
    private DiscoveredToken? _token;

    /// <summary>How long the phone flow waits between two status polls.</summary>
    public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(2);

    public SignViewModel(
        ILocalizationService l10n, StampPlacementViewModel placement, IEidPades pades,
        IPdfDigestSigningService digest, ISignedPdfStore store, ICitizenCertificateService certs,
        IOrgService orgs, IWebSessionStore sessions, ITokenRegistry tokens, ITokenPdfSigner tokenSigner,
        IDesktopActivityLog activity, PendingRegistrations pending, IOptions<velsaRaOptions> options,
        IUiDispatcher ui, INavigationService? navigation = null)
    {
        _l10n = l10n;
        Placement = placement;
        _pades = pades;
        _digest = digest;
        _store = store;
        _certs = certs;
        _orgs = orgs;
        _sessions = sessions;
        _tokens = tokens;
        _tokenSigner = tokenSigner;
        _activity = activity;
        _pending = pending;
        _navigation = navigation;
        // The portal base URL must parse as absolute. The rooted relative path replaces any path
        // on it, so a base ending in /api/ still resolves to /download at the host root. A URL
        // that does not parse leaves DownloadsUri null.
        DownloadsUri = Uri.TryCreate(options.Value.Backend.BaseUrl, UriKind.Absolute, out var portal)
            ? new Uri(portal, "/download") : null;

        // An empty name re-reads every label (they are read from the culture on each get); the
        // signer list is rebuilt for its texts and the organization names in the new language.
        _onCulture = (_, _) => { OnPropertyChanged(string.Empty); _ = LoadSignersAsync(); };
        _l10n.CultureChanged += _onCulture;
        // Sign-in and expiry are reported from any thread; the list is rebuilt on the UI thread.
        _onSession = (_, _) => ui.Post(() =>
        {
            OnPropertyChanged(nameof(CanSign));
            OnPropertyChanged(nameof(CanStartPhone));
            _ = LoadSignersAsync();
        });
        _sessions.Changed += _onSession;
        // Placement.BlocksSigning feeds both Can flags but is not an observable property of this
        // model, so OnPlacementBlocking forwards its change event.
        Placement.BlockingChanged += OnPlacementBlocking;
        // The first signer load is started without awaiting; its progress shows through
        // IsLoadingSigners.
        _ = LoadSignersAsync();
    }

    public StampPlacementViewModel Placement { get; }

    public ObservableCollection<SignerChoice> SignerChoices { get; } = new();

    #region State

    /// <summary>
    /// Phase decides every Is* phase flag and both Can flags, and all of them are raised together
    /// when it changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsIdle), nameof(IsUploading), nameof(IsWaiting),
        nameof(IsCompleting), nameof(IsCompleted), nameof(IsError), nameof(CanStartPhone), nameof(CanTokenSign))]
    private SignPhase _phase;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedFileName))] private string _fileName = string.Empty;
    [ObservableProperty] private string _selectedFileSize = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStartPhone), nameof(CanTokenSign))] private bool _hasSelectedFile;

    /// <summary>
    /// Changing the choice raises every flag that reads its kind or its role.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsPhoneChoice), nameof(IsTokenChoice), nameof(IsClaimedRoleMissing),
        nameof(CanStartPhone), nameof(CanTokenSign))]
    private SignerChoice? _selectedChoice;

    [ObservableProperty] private bool _isLoadingSigners;
    [ObservableProperty] private bool _verifyPageFirst;
    /// <summary>
    /// Any non-empty PIN enables token signing; its content is not checked here.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanTokenSign))] private string _tokenPin = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanTokenSign))] private bool _isTokenSigning;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanTokenSign))] private bool _tokenReady;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanTokenSign))] private bool _tokenSignerResolving;
    [ObservableProperty] private string _tokenProblem = string.Empty;
    [ObservableProperty] private string _tokenSignerValue = string.Empty;
    /// <summary>
    /// Any non-empty block text disables token signing; TokenChoiceAsync sets it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanTokenSign))] private string _tokenSignerBlock = string.Empty;
    [ObservableProperty] private string _tokenError = string.Empty;

    /// <summary>
    /// The five digit boxes are emptied together by ClearOutcome.
    /// </summary>
    [ObservableProperty] private string _digit1 = string.Empty;
    [ObservableProperty] private string _digit2 = string.Empty;
    [ObservableProperty] private string _digit3 = string.Empty;
    [ObservableProperty] private string _digit4 = string.Empty;
    [ObservableProperty] private string _digit5 = string.Empty;
    [ObservableProperty] private string _onBehalfName = string.Empty;
    [ObservableProperty] private string _waitingStatus = string.Empty;

    [ObservableProperty] private string? _savedPath;
    [ObservableProperty] private string _savedFileName = string.Empty;
    [ObservableProperty] private string _completedHint = string.Empty;
    [ObservableProperty] private string _signedOnBehalfText = string.Empty;
    [ObservableProperty] private string _stampInfo = string.Empty;
    [ObservableProperty] private string _stampWarning = string.Empty;
    [ObservableProperty] private string _registerWarning = string.Empty;
    [ObservableProperty] private string _demoNotice = string.Empty;

    [ObservableProperty] private string _errorMessage = string.Empty;
    [ObservableProperty] private bool _canRetry;
    [ObservableProperty] private bool _showDownloadLink;

    [ObservableProperty] private bool _isRetryingRegistrations;
    [ObservableProperty] private string _registerRetryNote = string.Empty;
    [ObservableProperty] private string _registerRefusalNote = string.Empty;

    /// <summary>
    /// Each of these is true for exactly one phase, and Phase's NotifyPropertyChangedFor raises
    /// them.
    /// </summary>
    public bool IsIdle => Phase == SignPhase.Idle;
    public bool IsUploading => Phase == SignPhase.Uploading;
    public bool IsWaiting => Phase == SignPhase.Waiting;
    public bool IsCompleting => Phase == SignPhase.Completing;
    public bool IsCompleted => Phase == SignPhase.Completed;
    public bool IsError => Phase == SignPhase.Error;

    /// <summary>
    /// Personal and organization choices sign on the phone, and a token choice signs with the
    /// token; with no selection, both flags are false.
    /// </summary>
    public bool IsPhoneChoice => SelectedChoice?.Kind is SignerKind.Personal or SignerKind.Organization;
    public bool IsTokenChoice => SelectedChoice?.Kind == SignerKind.Token;

    /// <summary>The choice signs on behalf of an organization but no role is known to claim for it.</summary>
    public bool IsClaimedRoleMissing => SelectedChoice is { } c && OnBehalf(c) && string.IsNullOrWhiteSpace(c.ClaimedRole);

    /// <summary>Phone signing needs a signed-in portal session.</summary>
    public bool CanSign => _sessions.Current is not null;

    /// <summary>
    /// Example: an organization choice whose role is unknown makes IsClaimedRoleMissing true and
    /// keeps this false, even with a file selected and a session present; a stamp placement that
    /// blocks signing does the same.
    /// </summary>
    public bool CanStartPhone => IsIdle && HasSelectedFile && IsPhoneChoice && CanSign && !IsClaimedRoleMissing
        && !Placement.BlocksSigning;

    /// <summary>
    /// Token signing needs no portal session. It does need a discovered token, a PIN, a finished
    /// signer lookup and an empty block text.
    /// </summary>
    public bool CanTokenSign => IsIdle && HasSelectedFile && IsTokenChoice && TokenReady && TokenPin.Length > 0
        && !IsTokenSigning && !TokenSignerResolving && TokenSignerBlock.Length == 0 && !Placement.BlocksSigning;

    public string SelectedFileName => FileName;

    /// <summary>Where a newer client can be downloaded (the portal's download page).</summary>
    public Uri? DownloadsUri { get; }

    /// <summary>
    /// Empty when nothing is waiting; otherwise the localized template is filled with the count, so
    /// two waiting registrations put 2 into its first placeholder.
    /// </summary>
    public string PendingRegistrationsText => _pending.Count > 0 ? F("Sign_Register_Pending", _pending.Count) : string.Empty;

    #endregion

    #region Labels (read in the current language on each get)

    public string Title => T("Sign_Title");
    public string Subtitle => T("Sign_Subtitle");
    public string PickTitle => T("Sign_Pick_Title");
    public string PickHint => T("Sign_Pick_Hint");
    public string PickButton => T("Sign_Pick_Button");
    public string RemoveFileLabel => T("Sign_RemoveFile");
    public string HowToSignLabel => T("Sign_HowToSign");
    public string SignersLoadingLabel => T("Sign_SignersLoading");
    public string PhoneStepInfo => T("Sign_Phone_StepInfo");
    public string PhoneSignStart => T("Sign_Phone_Start");
    public string VerifyPageFirstLabel => T("Sign_VerifyPageFirst");
    public string VerifyPageFirstHint => T("Sign_VerifyPageFirst_Hint");
    public string ClaimedRoleMissingText => T("Sign_ClaimedRoleMissing");
    public string NotSignedInLabel => T("Sign_NotSignedIn");
    public string OpenTokenPageLabel => T("Sign_Token_OpenPage");
    public string SignerLineLabel => T("Sign_Token_SignerLine");
    public string RefreshLabel => T("Sign_Refresh");
    public string TokenPinLabel => T("Sign_Token_Pin");
    public string PerSignPinNote => T("Sign_Token_PerSignPin");
    public string TokenSignStartLabel => T("Sign_Token_Start");
    public string UploadingLabel => T("Sign_Uploading");
    public string CompletingLabel => T("Sign_Completing");
    public string VerificationLabel => T("Sign_Verification");
    public string WaitingInstruction => T("Sign_Waiting_Instruction");
    public string FileLabel => T("Sign_File");
    public string OnBehalfLabel => T("Sign_OnBehalf");
    public string CancelLabel => T("Sign_Cancel");
    public string CompletedTitle => T("Sign_Completed_Title");
    public string RevealLabel => T("Sign_Reveal");
    public string NewFileLabel => T("Sign_NewFile");
    public string RetryLabel => T("Sign_Retry");
    public string DownloadLinkLabel => T("Sign_DownloadLink");
    public string RetryRegistrationLabel => T("Sign_Register_Retry");

    #endregion

    #region File and outcome

    /// <summary>Takes the picked PDF; one past <see cref="PdfSigning.MaxPdfBytes"/> or without a PDF header is rejected.</summary>
    public void Select(byte[] pdf, string fileName)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        // Size is checked before the header, so an oversized file is always reported as too large.
        if (pdf.Length > PdfSigning.MaxPdfBytes)
        {
            RejectFile(true);
            return;
        }
        // The header may follow a little leading junk, as PDF readers allow.
        if (pdf.AsSpan(0, Math.Min(pdf.Length, 1024)).IndexOf("%PDF-"u8) < 0)
        {
            Reject("Sign_Error_NotPdf");
            return;
        }

        // The previous outcome is cleared before the new file is taken.
        ClearOutcome();
        _pdf = pdf;
        FileName = PdfSigning.SanitizeFileName(fileName);
        // Sizes from 1 << 20 bytes (1048576) are shown in MB with one decimal, so 2621440 bytes
        // shows 2.5 MB. Smaller files are shown in whole KB, rounded down but at least 1, so 500
        // bytes shows 1 KB.
        SelectedFileSize = pdf.Length >= 1 << 20
            ? string.Format(CultureInfo.CurrentCulture, "{0:0.0} MB", pdf.Length / 1048576.0)
            : string.Format(CultureInfo.CurrentCulture, "{0} KB", Math.Max(1, pdf.Length / 1024));
        HasSelectedFile = true;
        Phase = SignPhase.Idle;
        // The stamp preview load is started and not awaited.
        _ = Placement.LoadAsync(pdf);
    }

    /// <summary>The page could not use the file: too large (checked before reading) or unreadable.</summary>
    public void RejectFile(bool tooLarge) => Reject(tooLarge ? "Sign_Error_TooLarge" : "Sign_Error_Unreadable");

    private void Reject(string key)
    {
        // ClearFile runs first because its ClearOutcome empties ErrorMessage; failing after it
        // keeps the message shown.
        ClearFile();
        Fail(T(key), canRetry: false);
    }

    [RelayCommand]
    private void ClearFile()
    {
        // A running sign is cancelled before its file is dropped.
        _cts?.Cancel();
        _pdf = null;
        FileName = SelectedFileSize = string.Empty;
        HasSelectedFile = false;
        ClearOutcome();
        Phase = SignPhase.Idle;
        // Loading null clears the stamp preview.
        _ = Placement.LoadAsync(null);
    }

    /// <summary>Back to an empty page for the next file.</summary>
    [RelayCommand]
    private void Reset() => ClearFile();

    [RelayCommand]
    private Task Retry()
    {
        // The phone flow starts again at once; token signing needs the PIN again, so it goes back to the form.
        Phase = SignPhase.Idle;
        return _lastWasPhone ? SignSelectedCommand.ExecuteAsync(null) : Task.CompletedTask;
    }

    [RelayCommand]
    private void Cancel() => _cts?.Cancel();

    /// <summary>
    /// Does nothing when no navigation service was given.
    /// </summary>
    [RelayCommand]
    private void OpenTokenPage() => _navigation?.NavigateTo("tokens");

    /// <summary>
    /// Rebuilding the signers also re-requests the certificate and organization lists after a
    /// failed load.
    /// </summary>
    [RelayCommand]
    private Task RefreshExtras() => LoadSignersAsync();

    /// <summary>
    /// Clears every outcome text and flag but leaves the file, the phase and the signer choices
    /// untouched.
    /// </summary>
    private void ClearOutcome()
    {
        ErrorMessage = TokenError = WaitingStatus = OnBehalfName = string.Empty;
        Digit1 = Digit2 = Digit3 = Digit4 = Digit5 = string.Empty;
        SavedPath = null;
        SavedFileName = CompletedHint = SignedOnBehalfText = StampInfo = StampWarning = RegisterWarning = DemoNotice = string.Empty;
        CanRetry = ShowDownloadLink = false;
    }

    #endregion

    /// <summary>
    /// Keeps IsSelected true on the selected choice only, and clears a token error left from the
    /// earlier choice.
    /// </summary>
    partial void OnSelectedChoiceChanged(SignerChoice? oldValue, SignerChoice? newValue)
    {
        if (oldValue is not null) oldValue.IsSelected = false;
        if (newValue is not null) newValue.IsSelected = true;
        TokenError = string.Empty;
    }

    private void OnPlacementBlocking(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(CanStartPhone));
        OnPropertyChanged(nameof(CanTokenSign));
    }

    /// <summary>
    /// An organization choice always signs on behalf; a token choice does so only when its
    /// certificate was matched to an organization.
    /// </summary>
    private static bool OnBehalf(SignerChoice c) => c.Kind == SignerKind.Organization || (c.Kind == SignerKind.Token && c.IsOrgToken);

    private string T(string key) => _l10n.GetString(key);

    /// <summary>
    /// Formats the localized template with the current culture, which matters for numbers such as
    /// the pending count.
    /// </summary>
    private string F(string key, params object[] args) => string.Format(CultureInfo.CurrentCulture, T(key), args);

    /// <summary>
    /// Asks for English only when the UI language is English; every other culture gets mn.
    /// </summary>
    private string Lang => _l10n.Current.TwoLetterISOLanguageName == "en" ? "en" : "mn";

    public void Dispose()
    {
        // Removes the same handlers the constructor added; _cts is set to null so later Cancel or
        // ClearFile calls skip it.
        _l10n.CultureChanged -= _onCulture;
        _sessions.Changed -= _onSession;
        Placement.BlockingChanged -= OnPlacementBlocking;
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }
}
