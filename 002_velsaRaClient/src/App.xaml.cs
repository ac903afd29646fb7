using velsaRa.Client.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace velsaRa.Client;

/// <summary>
/// The program start: builds and starts the host, then opens the main window; stops and disposes the host when the
/// window closes.
/// </summary>
public partial class App : Microsoft.UI.Xaml.Application
{
    private readonly IHost _host;

    /// <summary>The service container every page and window resolves from.</summary>
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>The main window, once it exists.</summary>
    public static Window? Window { get; private set; }

    /// <summary>The main window's HWND (pickers, dialogs).</summary>
    public static nint WindowHandle { get; private set; }

    public App()
    {
        // Services come first: the Localized resource in App.xaml resolves ILocalizationService while
        // InitializeComponent loads the resources.
        _host = AppHost.Build(DispatcherQueue.GetForCurrentThread());
        Services = _host.Services;
        InitializeComponent();
    }

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        await _host.StartAsync();

        var window = new MainWindow();
        Window = window;
        WindowHandle = WindowNative.GetWindowHandle(window);
        window.Closed += (_, _) =>
        {
            _host.StopAsync().GetAwaiter().GetResult();
            _host.Dispose();
        };
        window.Activate();
    }
}
