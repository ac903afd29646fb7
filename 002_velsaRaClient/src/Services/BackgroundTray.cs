/*
 * Owns the tray icon, its context menu and the native icon handle for the main window. Menu
 * choices and left clicks on the icon are posted to the window's dispatcher queue. The window's
 * Closing event is intercepted: while the background preference reads "true", the close is
 * cancelled and handed to MinimizeToTray, unless Exit has set the flag that lets it through.
 * Culture changes relabel the menu, and Dispose releases the icon and the handle.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using H.NotifyIcon.Core;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Windowing;

namespace velsaRa.Client.Services;

/// <summary>
/// The notification-area icon: show, hide, sign out and exit. While the "keep running in the background" setting
/// (<c>ui.background</c>) is on, closing the window hides it to the tray instead of ending the app.
/// </summary>
public sealed class BackgroundTray : IDisposable
{
    private const string BackgroundKey = "ui.background";

    private readonly MainWindow _window;
    private readonly ShellViewModel _shell;
    private readonly ILocalizationService _l;
    private readonly TrayIconWithContextMenu _icon;
    private readonly PopupMenuItem _show, _hide, _signOut, _exit;
    private readonly nint _hicon;
    /// <summary>
    /// Set only by Exit, just before it closes the window, so that OnClosing lets that close go
    /// ahead instead of cancelling it.
    /// </summary>
    private bool _exiting;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint LoadImage(nint instance, string name, uint type, int cx, int cy, uint load);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint icon);

    public BackgroundTray(MainWindow window, ShellViewModel shell)
    {
        _window = window;
        _shell = shell;
        _l = App.Services.GetRequiredService<ILocalizationService>();

        // Menu clicks run inside the tray's own menu loop, so each action is queued to the window's thread.
        _show = new PopupMenuItem(string.Empty, (_, _) => Post(Show));
        _hide = new PopupMenuItem(string.Empty, (_, _) => Post(Hide));
        _signOut = new PopupMenuItem(string.Empty, (_, _) => Post(() => _ = _shell.RequestLogoutAsync()));
        _exit = new PopupMenuItem(string.Empty, (_, _) => Post(Exit));
        // The items were created with empty text, and this call gives them their labels before the
        // menu is attached.
        SetTexts();

        // IMAGE_ICON, LR_LOADFROMFILE | LR_DEFAULTSIZE
        _hicon = LoadImage(0, Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico"), 1, 0, 0, 0x10 | 0x40);
        _icon = new TrayIconWithContextMenu("velsaRa")
        {
            Icon = _hicon,
            ToolTip = "velsaRa",
            ContextMenu = new PopupMenu { Items = { _show, _hide, new PopupMenuSeparator(), _signOut, _exit } },
        };
        _icon.Create();
        // A single left click and a double click both bring the window back.
        _icon.MessageWindow.MouseEventReceived += (_, e) =>
        {
            if (e.MouseEvent is MouseEvent.IconLeftMouseUp or MouseEvent.IconLeftDoubleClick)
            {
                Post(Show);
            }
        };

        _l.CultureChanged += OnCultureChanged;
        _window.AppWindow.Closing += OnClosing;
    }

    /// <summary>Hides the window; the tray icon brings it back.</summary>
    public void Hide() => _window.AppWindow.Hide();

    private void Show()
    {
        _window.AppWindow.Show();
        _window.Activate();
    }

    private void Exit()
    {
        _exiting = true;
        _window.Close();
    }

    private void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        // The stored value must be exactly "true". Any other value, or none, lets the window close
        // normally.
        if (!_exiting && PreferenceStore.Read(BackgroundKey) == "true")
        {
            args.Cancel = true;
            _window.MinimizeToTray();
        }
    }

    /// <summary>
    /// Relabelling is posted like the menu actions, so the item texts change on the window's
    /// thread.
    /// </summary>
    private void OnCultureChanged(object? sender, CultureInfo culture) => Post(SetTexts);

    private void SetTexts()
    {
        _show.Text = _l.GetString("Tray_Show");
        _hide.Text = _l.GetString("Tray_Hide");
        _signOut.Text = _l.GetString("Nav_Logout");
        _exit.Text = _l.GetString("Tray_Exit");
    }

    /// <summary>
    /// The result of TryEnqueue is ignored, so the action is dropped if the queue no longer accepts
    /// work.
    /// </summary>
    private void Post(Action action) => _window.DispatcherQueue.TryEnqueue(() => action());

    public void Dispose()
    {
        _l.CultureChanged -= OnCultureChanged;
        _icon.Dispose();
        // LoadImage returns 0 when it fails, and then there is no handle to destroy.
        if (_hicon != 0)
        {
            DestroyIcon(_hicon);
        }
    }
}
