using velsaRa.Application.Abstractions;

namespace velsaRa.Client.Services;

/// <summary>
/// IWindowHandleProvider over the client window's HWND (App.WindowHandle).
/// </summary>
public sealed class WindowHandleProvider : IWindowHandleProvider
{
    /// <summary>
    /// Reads App.WindowHandle on each access rather than caching it.
    /// </summary>
    public nint Handle => App.WindowHandle;
}
