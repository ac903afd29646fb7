namespace velsaRa.Presentation.Navigation;

/// <summary>
/// Moves the shell between its pages, named by route keys ("tokens", "settings", …).
/// </summary>
public interface INavigationService
{
    bool CanGoBack { get; }

    /// <summary>The route shown now; null before the first navigation.</summary>
    string? CurrentRoute { get; }

    /// <summary>Shows the route's page; false for an unknown route or before a frame is attached.</summary>
    bool NavigateTo(string routeKey, object? parameter = null);

    bool GoBack();

    /// <summary>Raised with the route key after each navigation.</summary>
    event EventHandler<string>? Navigated;
}
