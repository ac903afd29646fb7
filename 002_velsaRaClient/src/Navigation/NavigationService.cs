using velsaRa.Client.Views.Pages;
using velsaRa.Presentation.Navigation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;

namespace velsaRa.Client.Navigation;

/// <summary>
/// Frame-based INavigationService: routing-key -> page type map plus a
/// current-route tracker (the Frame alone cannot say which route it holds)
/// and a GoBack that updates the tracker from the entry it returns to.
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
    private object? _currentParameter;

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
            _currentParameter = parameter ?? routeKey;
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

        // Navigates again with the page's own parameter, bypassing the same-route check, so the page
        // is rebuilt in the new language; the old entry this pushes onto the back stack is dropped.
        if (_frame.Navigate(pageType, _currentParameter ?? _currentRoute, new SuppressNavigationTransitionInfo()))
        {
            _frame.BackStack.RemoveAt(_frame.BackStack.Count - 1);
        }
    }

    /// <inheritdoc />
    public bool GoBack()
    {
        if (_frame is null || !_frame.CanGoBack)
        {
            return false;
        }

        PageStackEntry entry = _frame.BackStack[_frame.BackStack.Count - 1];
        _frame.GoBack();

        // The entry gone back to names its route when it was opened with its route key (several
        // keys share InformationPage); otherwise the first key mapped to its page type is taken. An
        // unmapped page leaves the current route unchanged.
        string? route = entry.Parameter is string key && _routes.TryGetValue(key, out var keyType) && keyType == entry.SourcePageType
            ? key
            : _routes.FirstOrDefault(kvp => kvp.Value == _frame.SourcePageType).Key;
        if (route is not null)
        {
            _currentRoute = route;
            _currentParameter = entry.Parameter;
            this.Navigated?.Invoke(this, route);
        }

        return true;
    }

    /// <inheritdoc />
    public event EventHandler<string>? Navigated;
}
