/*
 * Holds the state behind a page of eID tokens: injected services, the selected entry, load
 * progress of two reference lists, which sheet is open, and a large set of flags. Fields marked
 * [ObservableProperty] become generated public properties that raise change notifications, so a
 * bound view can follow them. The class must stay partial because the toolkit's source generator
 * adds those properties to it. Plain underscore fields such as _foreignTab, _revokeChecked and
 * _renewRequested raise no notification when they change.
 */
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
    /// Dependencies are readonly, so the language only lets them be assigned in a constructor or
    /// field initializer.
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
    /// Keeping the handler in a field preserves one delegate instance, and an event only removes a
    /// handler equal to one that was added.
    /// </summary>
    private readonly EventHandler<CultureInfo> _onCultureChanged;
    /// <summary>
    /// The current time comes from this delegate rather than from DateTimeOffset.Now, so whoever
    /// supplies it decides what the time is.
    /// </summary>
    private readonly Func<DateTimeOffset> _now;

    private EidTokenEntry? _selection;

    // Лавлах өгөгдөл.
    private Load _certsLoad = Load.NotStarted;
    private Load _orgsLoad = Load.NotStarted;

    // Гол шугамын төлөв.
    private TokenSheet _sheet = TokenSheet.None;
    private EidTokenEntry? _sheetEntry;
    private bool _showInitForm;
    /// <summary>
    /// Nullable, so "no mode chosen" is distinct from every TokenFormatMode value.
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
    /// Setting a true or false result on this source resumes any code awaiting its Task with that
    /// answer.
    /// </summary>
    private TaskCompletionSource<bool>? _supersedeAnswer;

    /// <summary>
    /// Cancelling this source signals every CancellationToken taken from it.
    /// </summary>
    private CancellationTokenSource? _issueCts;

    /// <summary>
    /// The generator turns the field name selectedIssueOrg into a property named SelectedIssueOrg,
    /// so each of these fields must start with a lowercase letter.
    /// </summary>
    [ObservableProperty] private TokenOrgOption? selectedIssueOrg;   // Олгох үйлдлийн харьяалал

    [ObservableProperty] private TokenOrgOption? selectedFormatOrg;  // Бичгийн цэгийн харьяалал

    private bool _foreignTab;
    /// <summary>
    /// The explicit false matches the default for bool and changes nothing.
    /// </summary>
    [ObservableProperty] private bool isLoading = false;

    /// <summary>
    /// This is the only flag here that starts true, so before any update the view shows the
    /// no-token state and every other panel flag is false.
    /// </summary>
    [ObservableProperty] private bool showNoToken = true;
    [ObservableProperty] private bool showNoForeignToken;
    [ObservableProperty] private bool hasToken;
    [ObservableProperty] private bool isBlankSelected;                 // Хоосон сонгогдсон
    [ObservableProperty] private bool isForeignSelected;

    [ObservableProperty] private bool showIssuedOrg;
    [ObservableProperty] private bool showOrgCheckedOnSign;
    [ObservableProperty] private bool showNotInitialized;
    [ObservableProperty] private bool showCertsSection;
    [ObservableProperty] private bool showNoObjects;
    [ObservableProperty] private bool showActions;
    [ObservableProperty] private bool showPendingWrite;
    [ObservableProperty] private bool canCertAction;
    [ObservableProperty] private bool canTestAction;
    [ObservableProperty] private bool canPinAction;

    /// <summary>
    /// These flags describe the sheet; they are set independently, so nothing in the type stops
    /// more than one from being true.
    /// </summary>
    [ObservableProperty] private bool isSheetOpen;
    [ObservableProperty] private bool showTokenGone;
    [ObservableProperty] private bool isCertificateSheet;              // гэрчилгээний шугам
    [ObservableProperty] private bool isTestSheet;
    [ObservableProperty] private bool isPinSheet;
    [ObservableProperty] private bool isFormatSheet;

    [ObservableProperty] private bool showIssued;
    [ObservableProperty] private bool showValidity;
    [ObservableProperty] private bool canTestAfterIssue;
    [ObservableProperty] private bool showSteps;
    [ObservableProperty] private bool showApprove;
    [ObservableProperty] private bool showSupersede;
    [ObservableProperty] private bool showRenewConfirm;
    [ObservableProperty] private bool showIssueDisabled;
    [ObservableProperty] private bool showWriteRetry;
    [ObservableProperty] private bool canRewrite;
    [ObservableProperty] private bool showIssueForm;
    [ObservableProperty] private bool showOrgPicker;
    [ObservableProperty] private bool showOrgLoading;
    [ObservableProperty] private bool showScopeLocked;
    [ObservableProperty] private bool showScopeRefresh;
    [ObservableProperty] private bool showChangeSummary;
    [ObservableProperty] private bool showWillRevoke;
    [ObservableProperty] private bool canIssue;
    [ObservableProperty] private bool canRunTest;
    [ObservableProperty] private bool isTestRunning;
    [ObservableProperty] private bool showPinLocked;
    [ObservableProperty] private bool showChangeForm;
    [ObservableProperty] private bool canChange;
    [ObservableProperty] private bool isChangeRunning;
    [ObservableProperty] private bool showUnblockForm;
    [ObservableProperty] private bool canUnblock;
    [ObservableProperty] private bool isUnblockRunning;

    [ObservableProperty] private bool showFormatDone;
    [ObservableProperty] private bool showChooseType;                  // Хоёр сонголт
    [ObservableProperty] private bool showRevokeFirst;
    [ObservableProperty] private bool isRevokeChecking;

    [ObservableProperty] private bool showInitConfirm;
    [ObservableProperty] private bool showInitFormPanel;
    [ObservableProperty] private bool showFormatTypeFixed;
    [ObservableProperty] private bool showFormatOrgPicker;             // харьяалал сонгох
    [ObservableProperty] private bool canRunInit;
    [ObservableProperty] private bool isInitRunning;
}
