using velsaRa.Client.Views.Pages;
using velsaRa.Presentation.Navigation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;

namespace velsaRa.Client.Navigation;

/// <summary>
/// Frame-based INavigationService: routing-key -> page type map plus a
/// current-route tracker (the Frame alone cannot say which route it holds)
/// and a GoBack that updates the tracker from the new page type.
/// </summary>
public sealed class NavigationService : INavigationService
{
    /// <summary>
    /// Several keys map to InformationPage; the page tells them apart by the route key passed as
    /// the navigation parameter.
    /// </summary>
    private readonly Dictionary<string, Type> _routes = new(StringComparer.Ordinal)
    {
        ["token-reader"] = typeof(TokenReaderPage),
        ["profile"] = typeof(ProfilePage),
        ["activity"] = typeof(ActivityPage),
        ["support"] = typeof(InformationPage),
        ["privacy"] = typeof(InformationPage),
        ["lock"] = typeof(InformationPage),
        ["home"] = typeof(HomePage),
        ["sign"] = typeof(SignPage),
        ["signature-verify"] = typeof(SignatureVerifyPage),
        ["login"] = typeof(LoginPage),
        ["dashboard"] = typeof(DashboardPage),
        ["organizations"] = typeof(OrganizationsPage),
        ["children"] = typeof(ChildrenPage),
        ["certificates"] = typeof(CertificatesPage),
        ["settings"] = typeof(SettingsPage),
        ["tokens"] = typeof(TokensPage),
    };

    private Frame? _frame;
    private string? _currentRoute;

    /// <inheritdoc />
    public bool CanGoBack => _frame?.CanGoBack ?? false;

    /// <inheritdoc />
    public string? CurrentRoute => _currentRoute;

    /// <summary>
    /// Attaches the shell's content Frame before any navigation request.
    /// </summary>
    public void AttachFrame(Frame frame)
    {
        ArgumentNullException.ThrowIfNull(frame);
        _frame = frame;
    }

    /// <inheritdoc />
    public bool NavigateTo(string routeKey, object? parameter = null)
    {
        if (_frame is null || !_routes.TryGetValue(routeKey, out var pageType))
        {
            return false;
        }

        // Asking for the route already shown succeeds without navigating again, so no duplicate
        // entry is pushed onto the back stack.
        if (routeKey == _currentRoute)
        {
            return true;
        }

        // When no parameter is given, the route key itself is passed to the page.
        bool navigated = _frame.Navigate(pageType, parameter ?? routeKey, new EntranceNavigationTransitionInfo());
        if (navigated)
        {
            _currentRoute = routeKey;
            this.Navigated?.Invoke(this, routeKey);
        }

        return navigated;
    }

    /// <summary>
    /// Reloads the current route (language change). Suppress the anim.
    /// </summary>
    public void ReloadCurrent()
    {
        if (_frame is null || _currentRoute is null || !_routes.TryGetValue(_currentRoute, out var pageType))
        {
            return;
        }

        // Navigates again, bypassing the same-route check, so the page is rebuilt in the new
        // language; clearing the back stack afterwards drops the old entry.
        _frame.Navigate(pageType, _currentRoute, new SuppressNavigationTransitionInfo());
        _frame.BackStack.Clear();
    }

    /// <inheritdoc />
    public bool GoBack()
    {
        if (_frame is null || !_frame.CanGoBack)
        {
            return false;
        }

        _frame.GoBack();

        // Reverse lookup by page type takes the first matching key, so going back to
        // InformationPage reports "support" whatever key was used to reach it; an unmapped page
        // leaves the current route unchanged.
        string? route = _routes.FirstOrDefault(kvp => kvp.Value == _frame.SourcePageType).Key;
        if (route is not null)
        {
            _currentRoute = route;
            this.Navigated?.Invoke(this, route);
        }

        return true;
    }

    /// <inheritdoc />
    public event EventHandler<string>? Navigated;
}
