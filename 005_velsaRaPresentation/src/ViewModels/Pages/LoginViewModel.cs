using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Auth;
using velsaRa.Domain.Primitives;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// The sign-in page: the national ID starts a sign-in, the portal's 5-digit code is shown while the
/// person approves it on the phone, and the approved session becomes current (the shell then leaves
/// this page). The demo entry signs in to demo mode without the portal.
/// </summary>
public sealed partial class LoginViewModel : ObservableObject, IDisposable
{
    private readonly ICitizenAuthService _auth;
    private readonly IWebSessionStore _sessions;
    private readonly ILocalizationService _l10n;
    private ApiError? _error;

    public LoginViewModel(ICitizenAuthService auth, IWebSessionStore sessions, ILocalizationService l10n)
    {
        _auth = auth;
        _sessions = sessions;
        _l10n = l10n;
        _l10n.CultureChanged += OnCultureChanged;
        RefreshTexts();
    }

    [ObservableProperty] private string _nationalId = string.Empty;

    /// <summary>The code the phone shows too; null unless a sign-in is waiting for approval.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsWaiting))] private string? _code;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))] private string? _errorMessage;

    public bool IsWaiting => Code is not null;
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string _subtitle = string.Empty;
    [ObservableProperty] private string _nationalIdLabel = string.Empty;
    [ObservableProperty] private string _signInLabel = string.Empty;
    [ObservableProperty] private string _codeHint = string.Empty;
    [ObservableProperty] private string _cancelLabel = string.Empty;
    [ObservableProperty] private string _demoLabel = string.Empty;
    [ObservableProperty] private string _demoHint = string.Empty;

    /// <summary>Starts the sign-in and waits for the phone; SignInCancelCommand stops waiting.</summary>
    [RelayCommand(IncludeCancelCommand = true)]
    private async Task SignInAsync(CancellationToken ct)
    {
        Show(null);
        var start = await _auth.StartAsync(NationalId, ct);
        if (start.IsFailure)
        {
            Show(start.Error);
            return;
        }

        Code = start.Value.Code;
        var session = await _auth.WaitAsync(start.Value.SessionId, ct);
        Code = null;
        if (session.IsFailure && session.Error.Code != ApiErrorCode.Cancelled)
            Show(session.Error);
    }

    /// <summary>Demo mode with a local demo session; nothing goes to the portal.</summary>
    [RelayCommand]
    private void StartDemo()
    {
        Show(null);
        DemoMode.IsActive = true;
        _sessions.Set(new WebSession("demo", "demo"));
    }

    private void Show(ApiError? error)
    {
        _error = error;
        ErrorMessage = error is null ? null : ErrorText(error);
    }

    /// <summary>The portal's code as <c>Login_Error_&lt;code&gt;</c>, else a known phone-approval code, else network or generic.</summary>
    private string ErrorText(ApiError error)
    {
        var key = "Login_Error_" + error.Message;
        var text = _l10n.GetString(key);
        if (text != key)
            return text;
        return TokenMessages.CodeMessage(_l10n, error.Message) ?? _l10n.GetString(
            error.Code is ApiErrorCode.Transport or ApiErrorCode.Timeout or ApiErrorCode.ServiceUnavailable
                ? "Login_Error_Network" : "Login_Error_Generic");
    }

    private void OnCultureChanged(object? sender, System.Globalization.CultureInfo e) => RefreshTexts();

    private void RefreshTexts()
    {
        Title = _l10n.GetString("Login_Title");
        Subtitle = _l10n.GetString("Login_Subtitle");
        NationalIdLabel = _l10n.GetString("Login_Result_NationalId");
        SignInLabel = _l10n.GetString("Login_SignIn");
        CodeHint = _l10n.GetString("Login_Code_Hint");
        CancelLabel = _l10n.GetString("Logout_Confirm_Cancel");
        DemoLabel = _l10n.GetString("Login_Demo");
        DemoHint = _l10n.GetString("Demo_Badge_Hint");
        if (_error is not null)
            ErrorMessage = ErrorText(_error);
    }

    public void Dispose() => _l10n.CultureChanged -= OnCultureChanged;
}
