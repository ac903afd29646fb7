using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Auth;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels;

/// <summary>
/// The main window's state: signed in or not, demo or not, the sidebar menu and the selected
/// entry. It follows the session store, the demo switch and the language, and moves to the sign-in
/// page when the session ends and to the first page when one begins.
/// </summary>
public sealed partial class ShellViewModel : ObservableObject, IDisposable
{
    public const string LoginRoute = "login";
    public const string LogoutRoute = "__logout__";

    private static readonly (string Route, string Key, string Glyph)[] Main =
    [
        ("dashboard", "Nav_Dashboard", "\uE80F"),
        ("profile", "Nav_MyId", "\uE77B"),
        ("sign", "Nav_Sign", "\uE70F"),
        ("signature-verify", "Nav_SignatureVerify", "\uE73E"),
        ("tokens", "Nav_Tokens", "\uE8D7"),
        ("token-reader", "Nav_TokenReader", "\uE88E"),
        ("organizations", "Nav_MyOrganizations", "\uE821"),
        ("children", "Nav_Children", "\uE716"),
        ("activity", "Nav_Activity", "\uE81C"),
    ];

    private static readonly (string Route, string Key, string Glyph)[] Footer =
    [
        ("support", "Nav_Support", "\uE897"),
        ("privacy", "Nav_Privacy", "\uEA18"),
        ("lock", "Nav_Lock", "\uE72E"),
        ("settings", "Nav_Settings", "\uE713"),
        (LogoutRoute, "Nav_Logout", "\uE7E8"),
    ];

    private readonly INavigationService _navigation;
    private readonly IWebSessionStore _sessions;
    private readonly ICitizenAuthService _auth;
    private readonly ILocalizationService _l10n;
    private readonly IUiDispatcher _ui;

    public ShellViewModel(INavigationService navigation, IWebSessionStore sessions, ICitizenAuthService auth,
        ILocalizationService l10n, IUiDispatcher ui)
    {
        _navigation = navigation;
        _sessions = sessions;
        _auth = auth;
        _l10n = l10n;
        _ui = ui;
        _sessions.Changed += OnSessionChanged;
        DemoMode.Changed += OnDemoChanged;
        _l10n.CultureChanged += OnCultureChanged;
        _navigation.Navigated += OnNavigated;
        Refresh(follow: false);
    }

    [ObservableProperty] private bool _isAuthenticated;
    [ObservableProperty] private bool _isDemo;
    [ObservableProperty] private IReadOnlyList<MenuItem> _menuItems = [];
    [ObservableProperty] private IReadOnlyList<MenuItem> _footerItems = [];

    /// <summary>The entry of the route shown; setting another one navigates there.</summary>
    [ObservableProperty] private MenuItem? _selectedItem;

    /// <summary>Asks the person to confirm the sign-out (the window's dialog); true to go ahead.</summary>
    public Func<Task<bool>>? ConfirmLogout { get; set; }

    partial void OnSelectedItemChanged(MenuItem? value)
    {
        if (value is not null && value.Route != LogoutRoute && value.Route != _navigation.CurrentRoute)
            _navigation.NavigateTo(value.Route);
    }

    /// <summary>The sign-in page when signed out, else the first menu page.</summary>
    public void NavigateToInitial() => _navigation.NavigateTo(IsAuthenticated ? MenuItems[0].Route : LoginRoute);

    /// <summary>Signs out once <see cref="ConfirmLogout"/> agrees, then shows the sign-in page.</summary>
    public async Task RequestLogoutAsync()
    {
        if (ConfirmLogout is { } confirm && !await confirm())
            return;
        // A demo session never reached the portal, so it ends here.
        if (DemoMode.IsActive)
        {
            await DemoLogoutAsync();
            return;
        }
        await _auth.LogoutAsync();
        _navigation.NavigateTo(LoginRoute);
    }

    /// <summary>Leaves demo mode and drops its demo session.</summary>
    [RelayCommand]
    private async Task DemoLogoutAsync()
    {
        DemoMode.IsActive = false;
        await _sessions.ExpireAsync();
        _navigation.NavigateTo(LoginRoute);
    }

    private void OnSessionChanged(object? sender, WebSession? session) => _ui.Post(() =>
    {
        Refresh(follow: true);
        // Demo mode lives as long as its session (lock, expiry).
        if (session is null)
            DemoMode.IsActive = false;
    });

    private void OnDemoChanged(object? sender, EventArgs e) => _ui.Post(() => Refresh(follow: false));

    private void OnCultureChanged(object? sender, System.Globalization.CultureInfo e) => _ui.Post(() => Refresh(follow: false));

    private void OnNavigated(object? sender, string route) => SelectedItem = Find(route);

    private void Refresh(bool follow)
    {
        bool was = IsAuthenticated;
        IsAuthenticated = _sessions.Current is not null;
        IsDemo = DemoMode.IsActive;
        MenuItems = IsAuthenticated ? Build(Main) : [];
        FooterItems = IsAuthenticated ? Build(Footer) : [];
        SelectedItem = Find(_navigation.CurrentRoute);
        if (follow && was != IsAuthenticated)
            NavigateToInitial();
    }

    private MenuItem[] Build((string Route, string Key, string Glyph)[] items)
        => items.Select(i => new MenuItem(i.Route, _l10n.GetString(i.Key), i.Glyph)).ToArray();

    private MenuItem? Find(string? route)
        => MenuItems.Concat(FooterItems).FirstOrDefault(m => m.Route == route);

    public void Dispose()
    {
        _sessions.Changed -= OnSessionChanged;
        DemoMode.Changed -= OnDemoChanged;
        _l10n.CultureChanged -= OnCultureChanged;
        _navigation.Navigated -= OnNavigated;
    }
}
