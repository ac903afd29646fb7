using Microsoft.UI.Dispatching;
using velsaRa.Presentation.Services;
using Windows.Foundation;
#pragma warning disable CA1416 // WinUI is Windows-only; this project targets a Windows TFM.
namespace velsaRa.Client.Services;
/// <summary>The WinUI implementation of <see cref="IUiDispatcher"/> — a thin wrapper over
/// <see cref="DispatcherQueue"/>.</summary>
public sealed class UiDispatcher : IUiDispatcher
{
    private readonly DispatcherQueue _queue;

    /// <summary>Creates the wrapper around the UI-thread's <see cref="DispatcherQueue"/>.</summary>
    public UiDispatcher(DispatcherQueue queue) => _queue = queue;

    /// <inheritdoc />
    public bool HasThreadAccess => _queue.HasThreadAccess;

    /// <inheritdoc />
    public void Post(Action action)
    {
        // On the UI thread the action runs synchronously before Post returns; from any other
        // thread it runs later, so callers must not rely on when it runs.
        if (HasThreadAccess) { action(); return; }
        // If the queue has shut down the enqueue fails and the action is dropped.
        _ = _queue.TryEnqueue(() => action());   // lambda → DispatcherQueueHandler
    }
}
