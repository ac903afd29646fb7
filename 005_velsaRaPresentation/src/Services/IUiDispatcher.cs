namespace velsaRa.Presentation.Services;

/// <summary>
/// Marshals work onto the UI thread.
/// </summary>
public interface IUiDispatcher
{
    /// <summary>Whether the caller is on the UI thread.</summary>
    bool HasThreadAccess { get; }

    /// <summary>Runs the action on the UI thread: at once when already on it, else later.</summary>
    void Post(Action action);
}
