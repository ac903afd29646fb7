using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Domain;
using velsaRa.Domain.Tokens;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Token, enrollment, record, certificate, org and session services are injected once and kept
    /// for the view model's lifetime.
    /// </summary>
    private readonly IEidTokenService _tokens;
    private readonly ITokenEnrollmentService _enrollment;
    private readonly ITokenRecordStore _records;
    private readonly TokenIssuanceFlow _flow;
    private readonly ICitizenCertificateService _certs;
    private readonly IOrgService _orgs;
    private readonly IWebSessionStore _sessions;
    private readonly ILocalizationService _l10n;
    private readonly IUiDispatcher _ui;
    /// <summary>
    /// The culture-change handler is held in a field so that the same delegate instance can be
    /// unsubscribed later.
    /// </summary>
    private readonly EventHandler<CultureInfo> _onCultureChanged;
    /// <summary>
    /// The clock is injected as a delegate instead of read directly, so time-dependent checks such
    /// as validity can be driven by a fixed value.
    /// </summary>
    private readonly Func<DateTimeOffset> _now;

    /// <summary>
    /// This holds the token currently chosen in the list, and is null when none is selected.
    /// </summary>
    private EidTokenEntry? _selection;

    // Лавлах өгөгдөл.
    private Load _certsLoad = Load.NotStarted;
    /// <summary>
    /// Certificates and organisations are loaded separately, and each has its own progress state,
    /// starting at NotStarted.
    /// </summary>
    private Load _orgsLoad = Load.NotStarted;

    // Гол шугамын төлөв.
    private TokenSheet _sheet = TokenSheet.None;
    /// <summary>
    /// This records the token the open sheet was opened for, which may no longer match the current
    /// selection.
    /// </summary>
    private EidTokenEntry? _sheetEntry;
    private bool _showInitForm;
    /// <summary>
    /// This is null until a format mode has been chosen for the sheet.
    /// </summary>
    private TokenFormatMode? _formatMode;

    private bool _revokeChecked;

    /// <summary>
    /// This holds the token last formatted and the organisation it was formatted for, and is null
    /// until a format succeeds.
    /// </summary>
    private (string Serial, string? Etsi)? _formatChoice;

    private bool _renewRequested;

    /// <summary>
    /// Awaiting this source pauses issuance until the user answers the supersede question; true
    /// means proceed.
    /// </summary>
    private TaskCompletionSource<bool>? _supersedeAnswer;

    /// <summary>
    /// Cancelling this source stops the issuance currently running, and it is null when no issuance
    /// is in progress.
    /// </summary>
    private CancellationTokenSource? _issueCts;

    /// <summary>
    /// The issue and format sheets each keep their own organisation choice, so choosing in one does
    /// not change the other.
    /// </summary>
    [ObservablePropertyAttribute] private TokenOrgOption? selectedIssueOrg;   // Олгох үйлдлийн харьяалал

    [ObservablePropertyAttribute] private TokenOrgOption? selectedFormatOrg;  // Бичгийн цэгийн харьяалал

    /// <summary>
    /// This is true while the foreign-token tab is active, and it decides which empty-state message
    /// is shown.
    /// </summary>
    private bool _foreignTab;
    [ObservablePropertyAttribute] private bool isLoading = false;

    /// <summary>
    /// This starts true, so the "no token" panel shows until the first token list arrives.
    /// </summary>
    [ObservablePropertyAttribute] private bool showNoToken = true;
    [ObservablePropertyAttribute] private bool showNoForeignToken;
    [ObservablePropertyAttribute] private bool hasToken;
    [ObservablePropertyAttribute] private bool isBlankSelected;                 // Хоосон сонгогдсон
    [ObservablePropertyAttribute] private bool isForeignSelected;

    [ObservablePropertyAttribute] private bool showIssuedOrg;
    [ObservablePropertyAttribute] private bool showOrgCheckedOnSign;
    [ObservablePropertyAttribute] private bool showNotInitialized;
    [ObservablePropertyAttribute] private bool showCertsSection;
    [ObservablePropertyAttribute] private bool showNoObjects;
    [ObservablePropertyAttribute] private bool showActions;
    [ObservablePropertyAttribute] private bool showPendingWrite;
    [ObservablePropertyAttribute] private bool canCertAction;
    [ObservablePropertyAttribute] private bool canTestAction;
    [ObservablePropertyAttribute] private bool canPinAction;

    [ObservablePropertyAttribute] private bool isSheetOpen;
    [ObservablePropertyAttribute] private bool showTokenGone;
    [ObservablePropertyAttribute] private bool isCertificateSheet;              // гэрчилгээний шугам
    [ObservablePropertyAttribute] private bool isTestSheet;
    [ObservablePropertyAttribute] private bool isPinSheet;
    [ObservablePropertyAttribute] private bool isFormatSheet;

    [ObservablePropertyAttribute] private bool showIssued;
    [ObservablePropertyAttribute] private bool showValidity;
    [ObservablePropertyAttribute] private bool canTestAfterIssue;
    [ObservablePropertyAttribute] private bool showSteps;
    [ObservablePropertyAttribute] private bool showApprove;
    [ObservablePropertyAttribute] private bool showSupersede;
    [ObservablePropertyAttribute] private bool showRenewConfirm;
    [ObservablePropertyAttribute] private bool showIssueDisabled;
    [ObservablePropertyAttribute] private bool showWriteRetry;
    [ObservablePropertyAttribute] private bool canRewrite;
    [ObservablePropertyAttribute] private bool showIssueForm;
    [ObservablePropertyAttribute] private bool showOrgPicker;
    [ObservablePropertyAttribute] private bool showOrgLoading;
    [ObservablePropertyAttribute] private bool showScopeLocked;
    [ObservablePropertyAttribute] private bool showScopeRefresh;
    [ObservablePropertyAttribute] private bool showChangeSummary;
    [ObservablePropertyAttribute] private bool showWillRevoke;
    [ObservablePropertyAttribute] private bool canIssue;
    [ObservablePropertyAttribute] private bool canRunTest;
    [ObservablePropertyAttribute] private bool isTestRunning;
    [ObservablePropertyAttribute] private bool showPinLocked;
    [ObservablePropertyAttribute] private bool showChangeForm;
    [ObservablePropertyAttribute] private bool canChange;
    [ObservablePropertyAttribute] private bool isChangeRunning;
    [ObservablePropertyAttribute] private bool showUnblockForm;
    [ObservablePropertyAttribute] private bool canUnblock;
    [ObservablePropertyAttribute] private bool isUnblockRunning;

    [ObservablePropertyAttribute] private bool showFormatDone;
    [ObservablePropertyAttribute] private bool showChooseType;                  // Хоёр сонголт
    [ObservablePropertyAttribute] private bool showRevokeFirst;
    [ObservablePropertyAttribute] private bool isRevokeChecking;

    [ObservablePropertyAttribute] private bool showInitConfirm;
    [ObservablePropertyAttribute] private bool showInitFormPanel;
    [ObservablePropertyAttribute] private bool showFormatTypeFixed;
    [ObservablePropertyAttribute] private bool showFormatOrgPicker;             // харьяалал сонгох
    [ObservablePropertyAttribute] private bool canRunInit;
    [ObservablePropertyAttribute] private bool isInitRunning;
}
