/*
 * Holds the bindable state of the EID token page view model: its injected services, a list of
 * certificates, a cancellation source, and the labels and flags for the action buttons and the
 * sheet with its certificate, test, PIN and format panels. Each [ObservableProperty] field makes
 * the CommunityToolkit source generator emit a public property (for example _pinActionLabel
 * becomes PinActionLabel) that raises change notifications, so the view updates when a value is
 * set. Dispose cancels any operation tied to _cts and then releases it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Constants;
using velsaRa.Domain.Enums;
using velsaRa.Domain.Models;
using velsaRa.Domain.Ports.Inbound;
using velsaRa.Presentation.Localization.Pages;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.ViewModels.Components;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// ViewModel for the EID Token page.
/// </summary>
public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    private readonly IModalNavigationService _modalNavigationService;
    private readonly ICertificateService _certificateService;
    private readonly IUiRunner _uiRunner;
    /// <summary>
    /// Starts empty through the collection expression; readonly fixes the list instance, not its
    /// contents.
    /// </summary>
    private readonly List<CertificateInfo> _certificates = [];
    /// <summary>
    /// Null until a cancellable operation assigns a source, which is why Dispose goes through the
    /// null-conditional operator.
    /// </summary>
    private CancellationTokenSource? _cts;

    [ObservableProperty]
    private string _pinActionLabel;

    [ObservableProperty]
    private string _pinActionReason;

    [ObservableProperty]
    private string _formatActionLabel;

    /// <summary>
    /// Flags that gate the certificate, test and PIN actions on the page.
    /// </summary>
    [ObservableProperty] private bool _canCertAction;
    [ObservableProperty] private bool _canTestAction;
    [ObservableProperty] private bool _canPinAction;
    /// <summary>
    /// Opens or closes the sheet as a whole; the toggles below pick the inline panels shown inside
    /// it.
    /// </summary>
    [ObservableProperty] private bool _isSheetOpen;
    [ObservableProperty]
    private string _sheetTitle;

    [ObservableProperty]
    private string _closeLabel;

    [ObservableProperty]
    private string _cancelLabel;

    [ObservableProperty]
    private string _backLabel;

    [ObservableProperty] private bool _showTokenGone;
    [ObservableProperty]
    private string _tokenGoneText;

    // Inline panel toggles
    [ObservableProperty] private bool _isCertificateSheet;
    [ObservableProperty] private bool _isTestSheet;
    [ObservableProperty] private bool _isPinSheet;
    [ObservableProperty] private bool _isFormatSheet;

    //! Shared fields
    [ObservableProperty]
    private string _pinLabel;

    // Certificate panel
    [ObservableProperty] private bool _showIssued;
    [ObservableProperty]
    private string _issuedText;

    [ObservableProperty]
    private string _issuedOrgText;

    [ObservableProperty]
    private string _validityLabel;

    [ObservableProperty]
    private string _validityText;

    [ObservableProperty] private bool _showValidity;
    [ObservableProperty]
    private string _testAfterIssueText;

    [ObservableProperty] private bool _canTestAfterIssue;

    // Test panel
    [ObservableProperty] private bool _showSteps;
    [ObservableProperty]
    private string _stepCounterText;

    [ObservableProperty] private bool _showApprove;
    [ObservableProperty]
    private string _approveOnPhoneText;

    [ObservableProperty]
    private string _approveIssueText;

    [ObservableProperty] private bool _showSupersede;
    [ObservableProperty]
    private string _supersedeText;

    [ObservableProperty]
    private string _supersedeContinueLabel;

    // PIN panel
    [ObservableProperty]
    private string _codeLabel;

    [ObservableProperty]
    private string _verificationCode;

    public void Dispose()
    {
        // Cancel comes before Dispose because calling Cancel on a disposed source throws
        // ObjectDisposedException.
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
