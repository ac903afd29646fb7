/*
 * Builds the main window shell: a sidebar of menu buttons, a page header and a content frame that
 * the navigation service fills. Window size, title bar and theme are set once in the constructor.
 * After that, navigation, shell property changes, culture changes, theme changes and window
 * resizes all funnel into RefreshShell, which rebuilds the whole header, sidebar and profile menu
 * from the current ShellViewModel state. Every handler attached to a longer-lived service is
 * detached when the window closes, and the tray icon is disposed at the same time.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using velsaRa.Client.Controls;
using velsaRa.Client.Hosting;
using velsaRa.Client.Navigation;
using velsaRa.Client.Services;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Windows.System;
using WinRT.Interop;

namespace velsaRa.Client;

/// <summary>
/// Гол цонх: зүүн тору (brand + үндсэн цэс + доод цэс) ба баруун
/// агуулгын фрейм. Цэс нь ShellViewModel-ээс үүсгэгдэнэ.
/// </summary>
public sealed partial class MainWindow : Window, IDisposable
{
    /// <summary>
    /// Holds the authentication state, menu lists and selected item that every rebuild reads;
    /// setting SelectedItem here is how menu clicks are handed to it.
    /// </summary>
    private readonly ShellViewModel _shell;
    /// <summary>
    /// Cast to the concrete type because AttachFrame, ReloadCurrent and CurrentRoute are used; a
    /// different INavigationService registration would make the cast throw InvalidCastException.
    /// </summary>
    private readonly NavigationService _navigation;

    // Хэрэглэгч цэсийг гараар эвхсэн/дэлгэсэн төлөв; null бол цонхны
    // өргөнөөр автоматаар тодорхойлно.
    private bool? _collapsedOverride;

    /// <summary>
    /// Created at the end of the constructor and disposed through Dispose when the window closes.
    /// </summary>
    private readonly BackgroundTray _tray;

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    public MainWindow()
    {
        // Must run first, because every named element used below (RootLayout, AppTitleBar,
        // ContentFrame, Sidebar and the rest) is created here.
        InitializeComponent();

        ExtendsContentIntoTitleBar = true;
        SetTitleBar(AppTitleBar);
        AppWindow.SetIcon("Assets\\AppIcon.ico");

        // Цонхны хэмжээг DPI-д тааруулж, ажлын талбараас хэтрүүлэхгүй.
        uint dpi = GetDpiForWindow(WindowNative.GetWindowHandle(this));
        // At 144 DPI the scale is 1.5, so the width is min(1650, work area width - 80); an
        // 80-pixel margin keeps the window inside the work area on small screens.
        double scale = dpi / 96.0;
        var area = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        AppWindow.Resize(new Windows.Graphics.SizeInt32(
            (int)Math.Min(1100 * scale, area.Width - 80),
            (int)Math.Min(760 * scale, area.Height - 80)));

        // The theme is applied to the root only when the registered service is the concrete
        // ThemeService; any other implementation is skipped.
        if (App.Services.GetRequiredService<IThemeService>() is ThemeService themeService)
        {
            themeService.ApplyToRoot(RootLayout);
        }

        _shell = App.Services.GetRequiredService<ShellViewModel>();
        _navigation = (NavigationService)App.Services.GetRequiredService<INavigationService>();
        // The frame has to be attached before NavigateToInitial below, which needs a frame to show
        // the first page.
        _navigation.AttachFrame(ContentFrame);

        // Ctrl+, — тохиргоо руу шилжинэ.
        var settingsAccelerator = new KeyboardAccelerator
        {
            Key = (VirtualKey)188, // VK_OEM_COMMA
            Modifiers = VirtualKeyModifiers.Control,
        };
        // Marking the event handled stops the key combination from being processed any further.
        settingsAccelerator.Invoked += (_, args) =>
        {
            _navigation.NavigateTo("settings");
            args.Handled = true;
        };
        RootLayout.KeyboardAccelerators.Add(settingsAccelerator);

        // The page title and selected-item highlight depend on the current route, so every
        // navigation rebuilds the shell. The service outlives this window, so the handler is
        // detached on close.
        EventHandler<string> onNavigated = (_, __) =>
        {
            RefreshShell();
        };
        _navigation.Navigated += onNavigated;
        Closed += (_, __) => _navigation.Navigated -= onNavigated;

        // Shell properties may change off the UI thread; OnShellChanged marshals the rebuild when
        // needed.
        _shell.PropertyChanged += OnShellChanged;
        Closed += (_, __) => _shell.PropertyChanged -= OnShellChanged;

        // Хэл солигдоход цэс, title bar, хуучирсан хэлтэй хуудсыг сэргээнэ.
        var localization = App.Services.GetRequiredService<ILocalizationService>();
        // The initial flow direction comes from the current culture; OnCultureChanged updates it
        // later.
        RootLayout.FlowDirection = localization.Current.TextInfo.IsRightToLeft
            ? FlowDirection.RightToLeft
            : FlowDirection.LeftToRight;
        localization.CultureChanged += OnCultureChanged;
        RootLayout.ActualThemeChanged += OnActualThemeChanged;
        Closed += (_, __) =>
        {
            localization.CultureChanged -= OnCultureChanged;
            RootLayout.ActualThemeChanged -= OnActualThemeChanged;
        };

        // Builds the shell once before the first navigation; the navigation then triggers another
        // rebuild through the Navigated handler.
        RefreshShell();

        // The shell calls this delegate to ask the user before logging out, so it is assigned
        // before any navigation can offer a logout.
        _shell.ConfirmLogout = ConfirmLogoutAsync;
        _shell.NavigateToInitial();

        // Системийн tray дүрс — үргэлж үүсгэнэ.
        _tray = new BackgroundTray(this, _shell);

        // The dialog needs RootLayout.XamlRoot, which is only available once the element is
        // loaded; any exception from it is discarded so window start-up continues.
        RootLayout.Loaded += async (_, __) =>
        {
            try
            {
                await WhatsNew.ShowIfNewAsync(RootLayout.XamlRoot, RootLayout.FlowDirection);
            }
            catch (Exception)
            {
            }
        };

        // Ties the tray's lifetime to the window.
        Closed += (_, __) => Dispose();
    }

    public void Dispose()
    {
        _tray.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>Цонхыг tray руу нууна.</summary>
    public void MinimizeToTray() => _tray.Hide();

    /// <summary>
    /// The event can arrive on any thread, so the flow direction change, the menu rebuild and the
    /// page reload are queued on the window's dispatcher, letting labels and the current page pick
    /// up the new culture.
    /// </summary>
    private void OnCultureChanged(object? sender, System.Globalization.CultureInfo culture)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            RootLayout.FlowDirection = culture.TextInfo.IsRightToLeft
                ? FlowDirection.RightToLeft
                : FlowDirection.LeftToRight;
            RefreshShell();
            _navigation.ReloadCurrent();
        });
    }

    // Theme солигдоход title bar-ын товчны өнгө ба идэвхтэй хуудсыг дахин зурна.
    private void OnActualThemeChanged(FrameworkElement sender, object args)
    {
        if (_navigation != null)
        {
            // Runs on a later dispatcher turn, so RefreshShell reads the new ActualTheme when
            // choosing title bar and selection colours.
            DispatcherQueue.TryEnqueue(() =>
            {
                RefreshShell();
                _navigation.ReloadCurrent();
            });
        }
    }

    private void OnShellChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Rebuilds immediately on the UI thread; otherwise queues RefreshShell, because UI
        // elements may only be touched from that thread.
        if (DispatcherQueue.HasThreadAccess)
        {
            RefreshShell();
        }
        else
        {
            DispatcherQueue.TryEnqueue(RefreshShell);
        }
    }

    /// <summary>
    /// With no override, a width of 900 collapses the sidebar and 1200 expands it.
    /// </summary>
    private bool IsCollapsed => _collapsedOverride ?? RootLayout.ActualWidth < 1000;

    private void OnLayoutSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Skips the rebuild while _shell is not yet assigned.
        if (_shell != null)
        {
            RefreshShell();
        }
    }

    private void OnToggleSidebar(object sender, RoutedEventArgs e)
    {
        // Pins the opposite of the current state: at width 1200 IsCollapsed is false, so the
        // override becomes true. From then on the width no longer switches the sidebar
        // automatically.
        _collapsedOverride = !IsCollapsed;
        RefreshShell();
    }

    private void OnDemoLogout(object sender, RoutedEventArgs e)
    {
        _shell.DemoLogoutCommand.Execute(null);
    }

    /// <summary>
    /// Rebuilds everything from current state rather than patching it, so calling it repeatedly
    /// from any trigger gives the same result.
    /// </summary>
    private void RefreshShell()
    {
        AppWindow.TitleBar.ButtonBackgroundColor = Colors.Transparent;
        AppWindow.TitleBar.ButtonForegroundColor = RootLayout.ActualTheme == ElementTheme.Dark
            ? Colors.White
            : Colors.Black;
        AppWindow.TitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;

        bool authenticated = _shell.IsAuthenticated;
        bool collapsed = IsCollapsed;
        Sidebar.Visibility = authenticated ? Visibility.Visible : Visibility.Collapsed;
        // Authenticated and collapsed gives 68, authenticated and expanded gives 264, and
        // unauthenticated gives 0, which hides the column.
        SidebarColumn.Width = new GridLength(authenticated ? (collapsed ? 68 : 264) : 0);
        PageHeader.Visibility = authenticated ? Visibility.Visible : Visibility.Collapsed;
        HeaderRow.Height = new GridLength(authenticated ? 60 : 0);
        BrandText.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
        VersionText.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
        VersionText.Text = "v" + AppHost.DisplayVersion;

        var localization = App.Services.GetRequiredService<ILocalizationService>();

        // The "certificates" and "home" routes take their title from localized strings; every
        // other route uses the selected item's label, or an empty string when nothing is selected.
        PageTitle.Text = _navigation.CurrentRoute switch
        {
            "certificates" => localization.GetString("Nav_Certificates"),
            "home" => localization.GetString("Nav_Home"),
            _ => _shell.SelectedItem?.Label ?? string.Empty,
        };

        DemoBadge.Visibility = authenticated && _shell.IsDemo ? Visibility.Visible : Visibility.Collapsed;
        DemoBadgeText.Text = localization.GetString("Demo_Badge");
        ToolTipService.SetToolTip(DemoBadge, localization.GetString("Demo_Badge_Hint"));
        DemoLogout.Content = localization.GetString("Nav_Logout");

        var session = App.Services.GetRequiredService<
            velsaRa.Application.Abstractions.IWebSessionStore>().Current;
        ProfileName.Text = string.IsNullOrWhiteSpace(session?.FullName)
            ? localization.GetString("Common_User") : session!.FullName!;
        ProfileId.Text = session?.NationalId ?? string.Empty;

        BuildMenu(MainMenu, _shell.MenuItems, collapsed);
        BuildMenu(FooterMenu, _shell.FooterItems, collapsed);

        // The profile menu is cleared first; otherwise each rebuild would add its items again.
        ProfileMenu.Items.Clear();
        // Takes the items with these three routes from both lists, in list order; the logout entry
        // gets a separator above it and the danger brush.
        foreach (var item in _shell.MenuItems.Concat(_shell.FooterItems)
            .Where(m => m.Route is "dashboard" or "settings" or "__logout__"))
        {
            if (item.Route == "__logout__")
            {
                ProfileMenu.Items.Add(new MenuFlyoutSeparator());
            }

            var profileItem = new MenuFlyoutItem { Text = item.Label };
            if (item.Route == "__logout__")
            {
                profileItem.Foreground = PageLayout.Brush("EidDangerBrush");
            }

            profileItem.Click += (_, __) =>
            {
                if (item.Route == "__logout__")
                {
                    // "__logout__" is a route that is never navigated to; it starts the shell's
                    // logout request, which asks through ConfirmLogout.
                    _shell.RequestLogoutAsync();
                }
                else
                {
                    _shell.SelectedItem = item;
                }
            };
            ProfileMenu.Items.Add(profileItem);
        }
    }

    // Гарахаас өмнө баталгаажуулах диалогийг RootLayout-ийн XamlRoot дээр нээнэ.
    private async Task<bool> ConfirmLogoutAsync()
    {
        var localization = App.Services.GetRequiredService<ILocalizationService>();

        // The window may be hidden in the tray, so it is shown and activated before the dialog
        // opens over it.
        if (!AppWindow.IsVisible)
        {
            AppWindow.Show();
            Activate();
        }

        // DefaultButton is Close, so pressing Enter cancels instead of logging out.
        var dialog = new ContentDialog
        {
            Title = localization.GetString("Logout_Confirm_Title"),
            Content = new TextBlock
            {
                Text = localization.GetString("Logout_Confirm_Message"),
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = localization.GetString("Nav_Logout"),
            CloseButtonText = localization.GetString("Logout_Confirm_Cancel"),
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = RootLayout.XamlRoot,
            FlowDirection = RootLayout.FlowDirection,
        };

        // Returns true only for the primary button; Close, Escape or any other dismissal returns
        // false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private void BuildMenu(
        StackPanel panel,
        IReadOnlyList<MenuItem> items,
        bool collapsed)
    {
        // Rebuilt from scratch each time, so the old buttons are removed first.
        panel.Children.Clear();

        foreach (var item in items)
        {
            // Доод цэсэнд тохиргооны өмнө хуваагч зураас нэмнэ.
            if (item.Route == "settings" && panel == FooterMenu)
            {
                // Only FooterMenu gets this divider, placed above each item whose route is
                // "settings".
                panel.Children.Add(new Border
                {
                    Height = 1,
                    Margin = new Thickness(8, 6, 8, 6),
                    Background = new SolidColorBrush(Windows.UI.Color.FromArgb(0x28, 0x94, 0xA3, 0xB8)),
                });
            }

            // Selection comes from the navigation route, not from SelectedItem, so the highlight
            // follows whatever page is actually shown.
            bool selected = item.Route == _navigation.CurrentRoute;

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12,
            };
            content.Children.Add(new FontIcon
            {
                Glyph = item.IconGlyph,
                FontSize = 15,
                Width = 20,
                Foreground = new SolidColorBrush(selected
                    ? Colors.White
                    : Windows.UI.Color.FromArgb(0xFF, 0x94, 0xA3, 0xB8)),
            });

            // When collapsed, only the icon is shown; the label is still available through the
            // tooltip and automation name set below.
            if (!collapsed)
            {
                content.Children.Add(new TextBlock
                {
                    Text = item.Label,
                    FontSize = 14,
                    FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal,
                    Foreground = new SolidColorBrush(selected
                        ? Colors.White
                        : Windows.UI.Color.FromArgb(0xFF, 0x94, 0xA3, 0xB8)),
                    TextWrapping = TextWrapping.NoWrap,
                });
            }

            // A selected button gets a solid background whose colour depends on the dark or light
            // theme; unselected buttons stay transparent.
            var button = new Button
            {
                Style = (Style)RootLayout.Resources["SidebarButton"],
                Content = content,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = collapsed ? HorizontalAlignment.Center : HorizontalAlignment.Left,
                Padding = new Thickness(collapsed ? 0 : 12, 9, collapsed ? 0 : 12, 9),
                Background = new SolidColorBrush(selected
                    ? (RootLayout.ActualTheme == ElementTheme.Dark
                        ? Windows.UI.Color.FromArgb(0xFF, 0x84, 0xA8, 0xFF)
                        : Windows.UI.Color.FromArgb(0xFF, 0x3A, 0x6D, 0xFF))
                    : Colors.Transparent),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(8),
                Tag = item.Route,
            };
            // Gives screen readers the label even when only the icon is visible.
            AutomationProperties.SetName(button, item.Label);
            if (collapsed)
            {
                ToolTipService.SetToolTip(button, item.Label);
            }

            // Same dispatch as the profile menu: the logout route starts the logout request, and
            // every other route selects the item in the shell.
            button.Click += (_, __) =>
            {
                if (item.Route == "__logout__")
                {
                    _shell.RequestLogoutAsync();
                }
                else
                {
                    _shell.SelectedItem = item;
                }
            };

            panel.Children.Add(button);
        }
    }
}
