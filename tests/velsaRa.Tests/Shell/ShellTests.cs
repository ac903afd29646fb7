/*
 * Drives the shell, the sign-in page and sign-out through the program's own service registrations,
 * with a portal fixture answering the web calls. ShellHost adds real localization, an inline
 * dispatcher and a navigator that records each route, then opens the shell the way the main window
 * does. Tests then read the recorded routes to see where the shell went. The demo tests sit in
 * their own collection because DemoMode is one process-wide flag, and they reset it on dispose.
 * Portal state is only read under its Gate lock.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Infrastructure.Auth;
using velsaRa.Presentation;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels;
using velsaRa.Presentation.ViewModels.Pages;
using velsaRa.Tests.Portal;

namespace velsaRa.Tests.Shell;

/// <summary>Sign-in, the shell's menu and sign-out through the program's registrations, against the stand-in portal.</summary>
[Collection(PortalCollection.Name)]
public sealed class ShellTests(PortalFixture fixture)
{
    [Fact]
    public async Task Signed_out_shell_starts_on_sign_in_and_signing_in_shows_the_code_then_the_menu()
    {
        using var services = fixture.Services(ShellHost.Presentation);
        // With no stored session, NavigateToInitial lands on login, so the recorder holds exactly
        // that one route.
        var (shell, nav) = ShellHost.Open(services);
        Assert.False(shell.IsAuthenticated);
        Assert.Empty(shell.MenuItems);
        Assert.Equal(["login"], nav.Routes);

        var login = services.GetRequiredService<LoginViewModel>();
        var codes = new List<string>();
        // Every non-null Code the page publishes is collected, so the Assert.Single below proves
        // that exactly one verification code was shown during sign-in.
        login.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(login.Code) && login.Code is { } c) codes.Add(c); };
        login.NationalId = fixture.NationalId;
        await login.SignInCommand.ExecuteAsync(null);

        var session = services.GetRequiredService<IWebSessionStore>().Current;
        Assert.Equal(fixture.NationalId, session?.NationalId);
        var code = Assert.Single(codes);
        // The shown code and the stored session token must belong to the same login attempt on the
        // portal. This ties the code the user saw to the session that was kept.
        lock (fixture.Portal.State.Gate)
            Assert.Contains(fixture.Portal.State.Logins.Values, a => a.Code == code && a.Token == session!.Token);
        Assert.Null(login.ErrorMessage);
        Assert.True(shell.IsAuthenticated);
        Assert.False(shell.IsDemo);
        // The recorder skips repeat routes, so this list shows the shell moved from login to
        // dashboard exactly once after sign-in.
        Assert.Equal(["login", "dashboard"], nav.Routes);
        Assert.Equal("dashboard", shell.SelectedItem?.Route);
        // Settings and the logout entry must be the last two footer items, in that order.
        Assert.Equal(["settings", ShellViewModel.LogoutRoute], shell.FooterItems.TakeLast(2).Select(m => m.Route));

        // Selecting an entry navigates; the labels follow the language.
        shell.SelectedItem = shell.MenuItems.Single(m => m.Route == "tokens");
        Assert.Equal("tokens", nav.CurrentRoute);
        var l10n = services.GetRequiredService<ILocalizationService>();
        var mn = shell.SelectedItem?.Label;
        // After the culture switch, the selected item's label is read again rather than cached.
        // NotEqual proves it changed from the first culture's text.
        l10n.SetCulture(LocalizationService.English);
        Assert.Equal(l10n.GetString("Nav_Tokens"), shell.SelectedItem?.Label);
        Assert.NotEqual(mn, shell.SelectedItem?.Label);
    }

    [Fact]
    public async Task Sign_out_asks_first_declining_keeps_the_session_confirming_ends_it()
    {
        using var services = fixture.Services(ShellHost.Presentation);
        var token = (await fixture.SignInAsync(services)).Token!;
        var (shell, nav) = ShellHost.Open(services);
        // The first confirmation is declined and the second accepted. The queue would throw if the
        // shell asked more than twice.
        var answers = new Queue<bool>([false, true]);
        shell.ConfirmLogout = () => Task.FromResult(answers.Dequeue());

        await shell.RequestLogoutAsync();
        Assert.True(shell.IsAuthenticated);
        // After the decline, the route stays on dashboard and no navigation is recorded.
        Assert.Equal("dashboard", nav.CurrentRoute);

        await shell.RequestLogoutAsync();
        // An empty queue proves both logout requests asked for confirmation.
        Assert.Empty(answers);
        Assert.Null(services.GetRequiredService<IWebSessionStore>().Current);
        // The confirmed sign-out must also remove the session on the portal, not only locally.
        lock (fixture.Portal.State.Gate)
            Assert.False(fixture.Portal.State.Sessions.ContainsKey(token));
        Assert.False(shell.IsAuthenticated);
        Assert.Empty(shell.MenuItems);
        Assert.Equal("login", nav.CurrentRoute);
    }

    /// <summary>
    /// A national ID the portal does not know and a blank one each map to their own localized error
    /// key.
    /// </summary>
    [Theory]
    [InlineData("ZZ99999999", "Login_Error_citizen_not_found")]
    [InlineData(" ", "Login_Error_national_id_required")]
    public async Task Sign_in_shows_the_portals_error(string nationalId, string key)
    {
        using var services = fixture.Services(ShellHost.Presentation);
        var login = services.GetRequiredService<LoginViewModel>();
        login.NationalId = nationalId;
        await login.SignInCommand.ExecuteAsync(null);

        var l10n = services.GetRequiredService<ILocalizationService>();
        Assert.Equal(l10n.GetString(key), login.ErrorMessage);
        // The message must be translated text, not the bare resource key.
        Assert.NotEqual(key, login.ErrorMessage);
        Assert.Null(login.Code);
        Assert.Null(services.GetRequiredService<IWebSessionStore>().Current);
    }
}

/// <summary>The demo entry and the demo logout (DemoMode is process-wide), with a stand-in portal of its own.</summary>
[Collection("DemoMode")]
public sealed class ShellDemoTests(PortalFixture fixture) : IClassFixture<PortalFixture>, IDisposable
{
    /// <summary>The demo logout, or the demo session ending otherwise (lock, expiry), leaves demo mode.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Demo_entry_turns_demo_mode_on_and_demo_logout_turns_it_off(bool sessionExpires)
    {
        // The store is given a real file path, so the check below can prove that the demo session
        // is never written to disk.
        var sessionFile = PortalFixture.SessionPath();
        using var services = fixture.Services(s => ShellHost.Presentation(s.AddSingleton(new WebSessionStore(sessionFile))));
        var (shell, nav) = ShellHost.Open(services);

        services.GetRequiredService<LoginViewModel>().StartDemoCommand.Execute(null);
        Assert.True(DemoMode.IsActive);
        // The demo session stays in memory: a restart starts at sign-in.
        Assert.False(File.Exists(sessionFile));
        Assert.True(shell.IsDemo);
        Assert.True(shell.IsAuthenticated);
        Assert.Equal("dashboard", nav.CurrentRoute);
        // The portal does not know the demo session; its 401 does not end it.
        Assert.True((await services.GetRequiredService<IDashboardService>().GetAsync()).IsFailure);
        Assert.True(shell.IsAuthenticated);

        // Both paths must leave demo mode: expiry raised by the session store, or the shell's own
        // demo logout command.
        if (sessionExpires)
            await services.GetRequiredService<IWebSessionStore>().ExpireAsync();
        else
            await shell.DemoLogoutCommand.ExecuteAsync(null);
        Assert.False(DemoMode.IsActive);
        Assert.False(shell.IsDemo);
        Assert.Null(services.GetRequiredService<IWebSessionStore>().Current);
        Assert.Equal("login", nav.CurrentRoute);
    }

    /// <summary>
    /// Clears the process-wide flag even when an assertion failed, so the next test in the DemoMode
    /// collection starts outside demo mode.
    /// </summary>
    public void Dispose() => DemoMode.IsActive = false;
}

/// <summary>AddPresentation with the host's UI services: real localization, an inline dispatcher, a recording navigator.</summary>
internal static class ShellHost
{
    public static void Presentation(IServiceCollection s)
    {
        // An empty configuration is enough for AddPresentation here. The three UI services that
        // follow are the ones the host itself supplies.
        s.AddPresentation(new ConfigurationBuilder().Build());
        s.AddSingleton<ILocalizationService, LocalizationService>();
        s.AddSingleton<IUiDispatcher, InlineDispatcher>();
        s.AddSingleton<INavigationService, RecordingNavigation>();
    }

    /// <summary>The shell as MainWindow opens it.</summary>
    public static (ShellViewModel, RecordingNavigation) Open(IServiceProvider services)
    {
        var shell = services.GetRequiredService<ShellViewModel>();
        shell.NavigateToInitial();
        // The cast only holds when the provider was built through Presentation, which registers
        // RecordingNavigation as the singleton navigator.
        return (shell, (RecordingNavigation)services.GetRequiredService<INavigationService>());
    }

    public sealed class RecordingNavigation : INavigationService
    {
        public List<string> Routes { get; } = [];
        public bool CanGoBack => false;
        public string? CurrentRoute { get; private set; }
        public event EventHandler<string>? Navigated;

        /// <summary>Like the client's: the route already shown is not navigated again.</summary>
        public bool NavigateTo(string routeKey, object? parameter = null)
        {
            // Re-selecting the current route returns true without recording it. That is why Routes
            // holds only real moves.
            if (routeKey == CurrentRoute)
                return true;
            Routes.Add(routeKey);
            CurrentRoute = routeKey;
            Navigated?.Invoke(this, routeKey);
            return true;
        }

        public bool GoBack() => false;
    }
}
