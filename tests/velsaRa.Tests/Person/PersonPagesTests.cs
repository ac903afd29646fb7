/*
 * Runs the person-facing page view models and the PersonExtras figures against the fixture's
 * portal, each test over a fresh service provider. Tests sign in through the fixture when they
 * need to, run a view model's load or refresh command, and then compare its display properties
 * with the portal's shared State. Where a case needs different portal data, the test changes State
 * (under its Gate lock for the issued list) and puts it back in a finally block, so later tests in
 * the collection still see the seed. A free loopback port with nothing listening on it drives the
 * error paths. Each test instance saves its language choice under its own temp folder, and Dispose
 * deletes that folder.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application.Abstractions;
using velsaRa.Infrastructure.Esign;
using velsaRa.Presentation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;
using velsaRa.Stubs.Portal;
using velsaRa.Tests.Portal;

namespace velsaRa.Tests.Person;

/// <summary>The dashboard, profile, children, activity, organizations, certificates and settings pages' view models against the stand-in portal.</summary>
[Collection(PortalCollection.Name)]
public sealed class PersonPagesTests(PortalFixture fx) : IDisposable
{
    /// <summary>
    /// The GUID folder keeps each test instance's saved language apart from every other. Dispose
    /// deletes the whole folder, so the name has to stay unique.
    /// </summary>
    private readonly string _languageFile = Path.Combine(Path.GetTempPath(), "velsaRa-person-" + Guid.NewGuid().ToString("N"), "language");

    /// <summary>Host stand-ins: the WinUI theme service and the WinRT-stored eSign preference.</summary>
    private sealed class Theme : IThemeService
    {
        /// <summary>
        /// Keeps the last theme applied, so the settings test can read back what SelectedTheme set.
        /// </summary>
        public AppTheme Current { get; private set; }
        public void SetTheme(AppTheme theme) => Current = theme;
    }

    private sealed class Esign : IEsignPreferences
    {
        public bool UseToken { get; private set; }
        public event EventHandler<bool>? UseTokenChanged;
        /// <summary>
        /// The value is stored before the event is raised, so a handler that reads UseToken already
        /// sees the new setting.
        /// </summary>
        public void SetUseToken(bool value) { UseToken = value; UseTokenChanged?.Invoke(this, value); }
    }

    /// <summary>The services as AppHost builds them (AddPresentation, AddEsignBridge) over the fixture's portal side.</summary>
    private ServiceProvider Services(string? baseUrl = null) => fx.Services(s =>
    {
        // The bridge is configured with port 0. The bridge test therefore reads the real port from
        // bridge.WsPort instead of expecting a fixed number.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { [EsignBridgeService.PortKey] = "0" }).Build();
        s.AddPresentation(config).AddEsignBridge();
        // The same configuration object is also registered as IConfiguration, so services resolved
        // later read the same bridge port key.
        s.AddSingleton<IConfiguration>(config);
        // The localization service is built over the per-instance file, so a second service over
        // that file can show that a language choice was saved.
        s.AddSingleton<ILocalizationService>(new LocalizationService(_languageFile));
        s.AddSingleton<IThemeService, Theme>().AddSingleton<IEsignPreferences, Esign>();
    }, baseUrl);

    /// <summary>
    /// Counts the issued certificates that are neither revoked nor expired; this is the figure the
    /// dashboard and PersonExtras must show. The read is done under State.Gate because the tests
    /// change the Issued list under the same lock.
    /// </summary>
    private int ValidCount() { lock (fx.Portal.State.Gate) return fx.Portal.State.Issued.Count(i => !i.IsRevoked && i.Certificate.NotAfter > DateTime.Now); }

    [Fact]
    public async Task Dashboard_after_sign_in_shows_the_person_the_counts_and_the_sign_in()
    {
        await using var sp = Services();
        await fx.SignInAsync(sp);
        using var vm = sp.GetRequiredService<DashboardViewModel>();
        // The load command finishes only after its data has arrived, so the assertions below need
        // no polling.
        await vm.LoadCommand.ExecuteAsync(null);

        Assert.False(vm.IsError);
        Assert.False(vm.IsLoading);
        Assert.Equal(fx.Portal.State.Seed.Person.FullName, vm.DisplayName);
        // The initials come from the seeded person's full name, so this expectation has to change
        // if the seed changes.
        Assert.Equal("BD", vm.Initials);
        // The count is formatted with the current culture, the same way the view model renders it.
        Assert.Equal(fx.Portal.State.SignInCount.ToString(CultureInfo.CurrentCulture), vm.DisplayLoginCount);
        Assert.Equal(ValidCount().ToString(CultureInfo.CurrentCulture), vm.DisplayCertCount);
        // An em dash means a value is missing, as the unreachable-portal test shows. After a
        // sign-in a real time must appear here instead.
        Assert.NotEqual("—", vm.DisplayLastLogin);
        var signIn = Assert.Single(vm.Activity);
        // The sign-in made above is the only activity entry, so the full activity list and the
        // recent list hold the same single object.
        Assert.Equal(("Нэвтрэлт", "Амжилттай", "eID Desktop"), (signIn.Kind, signIn.ResultLabel, signIn.Service));
        Assert.Same(signIn, Assert.Single(vm.RecentActivity));
        Assert.Contains(vm.Devices, d => d is { StatusLabel: "Идэвхтэй", PlatformLabel: "Windows" });
    }

    [Fact]
    public async Task An_unreachable_portal_shows_the_errors()
    {
        // Nothing listens on this free loopback port, so every portal call from this provider
        // fails.
        await using var sp = Services($"http://127.0.0.1:{Loopback.FreePort()}");
        using var dashboard = sp.GetRequiredService<DashboardViewModel>();
        await dashboard.RefreshCommand.ExecuteAsync(null);
        Assert.True(dashboard.IsError);
        Assert.Equal(sp.GetRequiredService<ILocalizationService>().GetString("Dashboard_Error_Generic"), dashboard.ErrorMessage);
        // On failure the certificate count falls back to the dash, and PersonExtras records Failed
        // rather than NotLoaded.
        Assert.Equal(("—", ExtrasLoad.Failed), (dashboard.DisplayCertCount, sp.GetRequiredService<PersonExtras>().CertificatesLoad));

        using var children = sp.GetRequiredService<ChildrenViewModel>();
        await children.LoadListCommand.ExecuteAsync(null);
        // A failed load must not also report an empty list or a load still in progress, so the
        // page shows only the error state.
        Assert.Equal((true, false, false), (children.IsLoadFailed, children.IsEmptyList, children.IsLoadingList));

        using var orgs = sp.GetRequiredService<OrganizationsViewModel>();
        await orgs.LoadCommand.ExecuteAsync(null);
        Assert.Equal((true, false), (orgs.IsLoadFailed, orgs.IsEmpty));
    }

    [Fact]
    public async Task Profile_extras_count_only_valid_certificates_and_start_over_with_the_session()
    {
        await using var sp = Services();
        await fx.SignInAsync(sp);
        var state = fx.Portal.State;
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The certificate is freshly issued for 30 days, so its dates alone would make it count as
        // valid. Marking it revoked proves that the count also checks IsRevoked.
        var revoked = new IssuedCertificate(state.Ca.Issue(new PublicKey(key), new X500DistinguishedName("CN=Revoked"),
            X509KeyUsageFlags.DigitalSignature, TimeSpan.FromDays(30)), "AUTH", "PERSON-TEST", null) { IsRevoked = true };
        lock (state.Gate) state.Issued.Add(revoked);

        var extras = sp.GetRequiredService<PersonExtras>();
        Assert.Equal(ExtrasLoad.NotLoaded, extras.CertificatesLoad);
        // The extra certificate is removed in finally, so the shared portal state keeps its seeded
        // list even if LoadAsync throws.
        try
        {
            await extras.LoadAsync();
        }
        finally
        {
            lock (state.Gate) state.Issued.Remove(revoked);
        }
        Assert.Equal(ExtrasLoad.Loaded, extras.CertificatesLoad);
        // ValidCount runs after the revoked entry has been removed. That entry must never have
        // been counted, so both sides give the same figure.
        Assert.Equal(ValidCount(), extras.ValidCertificateCount);

        // Expiring the session resets PersonExtras to NotLoaded with a count of zero, so the next
        // session cannot see the previous figures.
        await sp.GetRequiredService<IWebSessionStore>().ExpireAsync();
        Assert.Equal((ExtrasLoad.NotLoaded, 0), (extras.CertificatesLoad, extras.ValidCertificateCount));
    }

    /// <summary>
    /// The expected certificate end date is midnight UTC, converted to local time before it is
    /// formatted, because the list shows local dates. In a time zone west of UTC, for example
    /// UTC-5, the day shown is therefore one day earlier than the UTC day.
    /// </summary>
    private static readonly string Until = new DateTimeOffset(2030, 1, 1, 0, 0, 0, TimeSpan.Zero).ToLocalTime().ToString("yyyy.MM.dd", CultureInfo.InvariantCulture);

    [Fact]
    public async Task Children_list_and_its_empty_state()
    {
        await using var sp = Services();
        await fx.SignInAsync(sp);
        using var vm = sp.GetRequiredService<ChildrenViewModel>();
        await vm.LoadListCommand.ExecuteAsync(null);
        Assert.Equal((false, false), (vm.IsLoadFailed, vm.IsEmptyList));
        // The first seeded child is registered and has a certificate end date. The second is
        // unregistered and shows the Warn variant with an empty date.
        Assert.Collection(vm.Items,
            c => Assert.Equal(("Temuulen Bat-Erdene", "Бүртгэлтэй", "OK", Until), (c.Name, c.StatusLabel, c.StatusVariant, c.CertUntil)),
            c => Assert.Equal(("Бүртгэлгүй", "Warn", ""), (c.StatusLabel, c.StatusVariant, c.CertUntil)));

        // Seed.Children is the list the portal serves. It is emptied in place to produce the empty
        // state, and the finally block restores the same entries for the other tests.
        var seeded = fx.Portal.State.Seed.Children;
        var kept = seeded.ToList();
        seeded.Clear();
        try
        {
            // Refresh reloads the list while the seed is empty, which must switch the page to its
            // empty state with no items.
            await vm.RefreshCommand.ExecuteAsync(null);
            Assert.Equal((true, 0), (vm.IsEmptyList, vm.Items.Count));
        }
        finally
        {
            seeded.AddRange(kept);
        }
    }

    [Fact]
    public async Task Activity_organizations_and_certificates_lists()
    {
        await using var sp = Services();
        await fx.SignInAsync(sp);
        using var activity = sp.GetRequiredService<ActivityViewModel>();
        await activity.LoadCommand.ExecuteAsync(null);
        // The session made above holds only its own sign-in, so exactly one AUTH entry is
        // expected.
        var entry = Assert.Single(activity.Items);
        Assert.Equal(("AUTH", "Нэвтрэлт", "OK", "eID Desktop"), (entry.RawKind, entry.KindLabel, entry.ResultVariant, entry.RpName));

        using var orgs = sp.GetRequiredService<OrganizationsViewModel>();
        await orgs.LoadCommand.ExecuteAsync(null);
        // Organizations keep the seed's order and come in the default language, with their admin
        // and member roles turned into labels.
        Assert.Equal(
            new[] { ("NTRMN-1234567", "Хаан Трейд ХХК", "Админ"), ("NTRMN-7654321", "Сүхбаатар дүүргийн сургууль", "Гишүүн") },
            orgs.Items.Select(o => (o.Etsi, o.Name, o.RoleLabel)));

        using var certs = sp.GetRequiredService<CertificatesViewModel>();
        await certs.LoadCommand.ExecuteAsync(null);
        lock (fx.Portal.State.Gate)
            Assert.Equal(fx.Portal.State.Issued.Select(i => i.SerialHex), certs.Items.Select(c => c.SerialNumber));
        // The row of the signing certificate carries the certificate's DER bytes unchanged.
        var sign = Assert.Single(certs.Items, c => c.SerialNumber == fx.Portal.State.SignCertificate.SerialHex);
        Assert.Equal(("Гарын үсэг", "Хувь хүн", "Хүчинтэй", "OK"), (sign.TypeLabel, sign.HolderLabel, sign.StateLabel, sign.StateVariant));
        Assert.Equal(fx.Portal.State.SignCertificate.Certificate.RawData, sign.Der);
    }

    [Fact]
    public async Task Settings_switch_the_language_and_the_esign_mode_and_show_the_bridge()
    {
        await using var sp = Services();
        using var vm = sp.GetRequiredService<SettingsViewModel>();
        var l10n = sp.GetRequiredService<ILocalizationService>();
        // Before any change, the section title is in the default language, and the bridge has not
        // been started, so it reports Idle.
        Assert.Equal(("Хэл", "Idle"), (vm.LanguageSectionTitle, vm.EsignStatusVariant));

        // Selecting English switches the shared localization service at once, so the title and the
        // bridge status already read in English.
        vm.SelectedLanguage = vm.AvailableLanguages.Single(l => l.Key == "en");
        Assert.Equal(("en", "Language", "Not running"), (l10n.Current.Name, vm.LanguageSectionTitle, vm.EsignStatus));
        // English is the second entry of AvailableLanguages, and the selection is that same
        // instance.
        Assert.Same(vm.AvailableLanguages[1], vm.SelectedLanguage);
        // A new service over the same file starts in English, which proves the choice was written
        // to the file.
        Assert.Equal("en", new LocalizationService(_languageFile).Current.Name);

        var raised = new List<string?>();
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // Setting UseToken writes through to the eSign preferences and raises a property change
        // for the bindings.
        vm.UseToken = true;
        Assert.True(sp.GetRequiredService<IEsignPreferences>().UseToken);
        Assert.Contains(nameof(vm.UseToken), raised);

        // Choosing the Dark entry must reach the theme service as AppTheme.Dark.
        vm.SelectedTheme = vm.AvailableThemes.Single(t => t.Key == "Dark");
        Assert.Equal(AppTheme.Dark, sp.GetRequiredService<IThemeService>().Current);

        var bridge = sp.GetRequiredService<IEsignBridgeService>();
        bridge.Start();
        try
        {
            // A second view model, resolved while the bridge is running, reports it as listening
            // on the port it actually bound.
            using var running = sp.GetRequiredService<SettingsViewModel>();
            Assert.Equal(("OK", $"Listening on port {bridge.WsPort}"), (running.EsignStatusVariant, running.EsignStatus));
        }
        finally
        {
            // Stopping the bridge in finally frees its port even when the assertion fails.
            bridge.Stop();
        }
    }

    public void Dispose()
    {
        // The existence check covers tests that never saved a language, in which case the folder
        // may not exist.
        var folder = Path.GetDirectoryName(_languageFile)!;
        if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true);
    }
}
