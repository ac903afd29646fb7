/*
 * Exercises the sign page's view model as AddPresentation registers it, against a portal fixture,
 * in both a signed-in session and demo mode. SignPageTests builds the services with signed PDFs
 * and pending registrations written to a per-test temporary folder, signs in or enters demo mode,
 * waits for the signer list, and optionally selects a small PDF. Dispose clears DemoMode and
 * deletes the folder. Portal-backed tests share the portal collection. The demo tests run in the
 * DemoMode collection, each class with its own fixture, and assert that nothing reaches the
 * portal's registrations.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Pades;
using velsaRa.Infrastructure.Demo;
using velsaRa.Infrastructure.Files;
using velsaRa.Presentation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;
using velsaRa.Tests.Portal;

namespace velsaRa.Tests.Sign;

/// <summary>
/// The sign page's jobs through SignViewModel as AddPresentation registers it, against the stand-in
/// portal. Signed files and pending registrations go to a temporary folder.
/// </summary>
public abstract class SignPageTests(PortalFixture fixture) : IDisposable
{
    /// <summary>
    /// A minimal byte sequence with a PDF header and an end-of-file marker, enough to pass the
    /// page's PDF check.
    /// </summary>
    protected static readonly byte[] Pdf = "%PDF-1.4\n1 0 obj << /Type /Page >> endobj\n%%EOF\n"u8.ToArray();
    /// <summary>
    /// A fresh GUID folder per test instance keeps saved files and pending registrations apart and
    /// lets Dispose delete them all.
    /// </summary>
    protected readonly string _dir = Path.Combine(Path.GetTempPath(), "velsaRa-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A random suffix keeps the file name unique across tests sharing one portal, so lookups by
    /// FileName find only this test's digest.
    /// </summary>
    protected readonly string _file = "contract-" + Guid.NewGuid().ToString("N")[..8] + ".pdf";

    protected PortalFixture Fixture => fixture;

    /// <summary>Signed in to the portal, or through the sign-in page's demo entry; the page then opens.</summary>
    protected async Task<(ServiceProvider, SignViewModel)> OpenAsync(bool demo = false, bool select = true)
    {
        var services = fixture.Services(s =>
        {
            s.AddPresentation(new ConfigurationBuilder().Build());
            s.AddSingleton<ILocalizationService, LocalizationService>();
            s.AddSingleton<IUiDispatcher, InlineDispatcher>();
            s.AddSingleton<ISignedPdfStore>(new DownloadsPdfStore(() => _dir));
            s.AddSingleton(new PendingRegistrations(_dir));
        });
        // Demo mode is entered through the sign-in page's command, the same way the user would.
        if (demo)
            services.GetRequiredService<LoginViewModel>().StartDemoCommand.Execute(null);
        else
            await fixture.SignInAsync(services);
        var vm = services.GetRequiredService<SignViewModel>();
        // Waits at most 400 × 25 ms, about 10 seconds, until the signer list has loaded and holds
        // at least one choice. The assertion after it fails if loading is still running.
        for (int i = 0; i < 400 && (vm.IsLoadingSigners || vm.SignerChoices.Count == 0); i++)
            await Task.Delay(25);
        Assert.False(vm.IsLoadingSigners);
        // A short poll interval keeps the phone-approval wait in these tests brief.
        vm.PollInterval = TimeSpan.FromMilliseconds(20);
        if (select)
            vm.Select(Pdf, _file);
        return (services, vm);
    }

    protected IReadOnlyList<System.Text.Json.JsonElement> Registered()
    {
        // The list is copied while holding the Gate, so callers can enumerate it after the lock is
        // released.
        lock (fixture.Portal.State.Gate)
            return fixture.Portal.State.Registrations.ToList();
    }

    protected static string L(IServiceProvider services, string key) => services.GetRequiredService<ILocalizationService>().GetString(key);

    public void Dispose()
    {
        DemoMode.IsActive = false;
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, recursive: true);
    }
}

/// <summary>
/// Shares the portal fixture with the shell tests; the collection runs its tests one at a time.
/// </summary>
[Collection(PortalCollection.Name)]
public sealed class SignViewModelTests(PortalFixture fixture) : SignPageTests(fixture)
{
    [Fact]
    public async Task Phone_signing_for_an_organization_shows_the_digest_code_saves_and_registers()
    {
        var (services, vm) = await OpenAsync();
        var org = vm.SignerChoices.First(c => c.Kind == SignerKind.Organization);
        Assert.Equal(L(services, "Sign_Role_Admin"), org.ClaimedRole);
        vm.SelectedChoice = org;
        Assert.True(vm.CanStartPhone);

        await vm.SignSelectedCommand.ExecuteAsync(null);

        Assert.True(vm.IsCompleted, vm.ErrorMessage);
        // Single works because _file is unique to this test. The digest records which organization
        // the signature was made on behalf of.
        var digest = Fixture.Portal.State.Digests.Values.Single(d => d.FileName == _file);
        Assert.Equal(org.OrgEtsi, digest.OnBehalfOf);
        // The five displayed digits, joined in order, must equal the code derived from the
        // digest's data-to-be-signed.
        Assert.Equal(DigestVerificationCode.FromDtbs(digest.Dtbs), vm.Digit1 + vm.Digit2 + vm.Digit3 + vm.Digit4 + vm.Digit5);
        Assert.True(File.Exists(vm.SavedPath));
        Assert.StartsWith(_dir, vm.SavedPath);
        // The portal registration is matched by sessionId, which equals the digest Id in
        // hyphenated "D" form.
        Assert.Contains(Registered(), r => r.TryGetProperty("sessionId", out var id) && id.GetString() == digest.Id.ToString("D"));
        Assert.Empty(services.GetRequiredService<PendingRegistrations>().All);
        Assert.Contains(services.GetRequiredService<IDesktopActivityLog>().Entries, e => e.Type == "PDF_SIGN" && e.Detail == _file);
    }

    [Fact]
    public async Task A_refused_registration_is_kept_and_a_retry_registers_it()
    {
        var (services, vm) = await OpenAsync();
        vm.SelectedChoice = vm.SignerChoices[0];
        // The session ends once the phone approved, so the registration that follows is refused.
        vm.PropertyChanged += (_, e) =>
        {
            // Sessions are dropped exactly when the phase turns to Completing, after the phone
            // approved but before registration.
            if (e.PropertyName == nameof(vm.Phase) && vm.Phase == SignPhase.Completing)
                Fixture.Portal.State.DropSessions();
        };

        await vm.SignSelectedCommand.ExecuteAsync(null);
        Assert.True(vm.IsCompleted, vm.ErrorMessage);
        // Signing still completes with a saved file. Only registration fails, so it is kept as
        // pending with a sign-in warning.
        Assert.Equal(L(services, "Sign_Register_Login"), vm.RegisterWarning);
        var pending = services.GetRequiredService<PendingRegistrations>();
        Assert.Single(pending.All);
        Assert.DoesNotContain(Registered(), r => r.GetProperty("fileName").GetString() == _file);

        // After signing in again, the retry empties the pending list and clears both the pending
        // and refusal texts.
        await Fixture.SignInAsync(services);
        await vm.RetryRegistrationsCommand.ExecuteAsync(null);
        Assert.Empty(pending.All);
        Assert.Empty(vm.PendingRegistrationsText);
        Assert.Empty(vm.RegisterRefusalNote);
        Assert.Contains(Registered(), r => r.GetProperty("fileName").GetString() == _file);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_too_large_or_non_PDF_file_is_rejected(bool tooLarge)
    {
        var (services, vm) = await OpenAsync(select: false);
        // The oversized buffer starts with the PDF header, so size alone triggers the rejection;
        // the other case fails only the PDF check.
        var bytes = tooLarge ? new byte[PdfSigning.MaxPdfBytes + 1] : "not a pdf"u8.ToArray();
        if (tooLarge)
            Pdf.CopyTo(bytes, 0);

        vm.Select(bytes, "x.pdf");

        Assert.True(vm.IsError);
        // A rejected file is not kept as the selection, and no retry is offered.
        Assert.False(vm.HasSelectedFile);
        Assert.False(vm.CanRetry);
        Assert.Equal(L(services, tooLarge ? "Sign_Error_TooLarge" : "Sign_Error_NotPdf"), vm.ErrorMessage);
    }
}

/// <summary>Signing in demo mode, entered as the sign-in page does (DemoMode is process-wide), with a stand-in portal of its own.</summary>
[Collection("DemoMode")]
public sealed class SignDemoTests(PortalFixture fixture) : SignPageTests(fixture), IClassFixture<PortalFixture>
{
    [Fact]
    public async Task The_demo_card_signs_after_a_wrong_PIN_and_nothing_goes_to_the_portal()
    {
        var (services, vm) = await OpenAsync(demo: true);
        // Demo mode offers a single token choice, which is ready at once.
        vm.SelectedChoice = vm.SignerChoices.Single(c => c.Kind == SignerKind.Token);
        Assert.True(vm.TokenReady);

        vm.TokenPin = "0000";
        await vm.SignWithTokenCommand.ExecuteAsync(null);
        // A wrong PIN leaves the page idle and clears the PIN field so it can be re-entered.
        Assert.Equal(L(services, "Token_Error_PinIncorrect"), vm.TokenError);
        Assert.True(vm.IsIdle);
        Assert.Empty(vm.TokenPin);

        vm.TokenPin = "1234";
        Assert.True(vm.CanTokenSign);
        await vm.SignWithTokenCommand.ExecuteAsync(null);
        Assert.True(vm.IsCompleted, vm.ErrorMessage + vm.TokenError);
        Assert.True(File.Exists(vm.SavedPath));
        // The demo signature is saved with a _DEMO.pdf suffix, and the portal receives no
        // registration.
        Assert.EndsWith("_DEMO.pdf", vm.SavedPath);
        Assert.Empty(Registered());
        Assert.Empty(services.GetRequiredService<PendingRegistrations>().All);
        Assert.Empty(vm.RegisterWarning);
    }

    [Fact]
    public async Task Signing_for_an_organization_without_a_claimed_role_is_refused_before_the_token_is_used()
    {
        var (services, vm) = await OpenAsync(demo: true);
        // A token issued for an organization the person holds no role in.
        vm.SelectedChoice = new SignerChoice(SignerKind.Token, "eID", string.Empty)
        {
            TokenSerial = DemoToken.Serial, IsOrgToken = true, OrgEtsi = "NTRMN-0000000", OrgName = "Other LLC",
        };
        // The hand-built choice carries an empty claimed role for an organization token, which
        // flags the role as missing and disables signing.
        Assert.True(vm.IsClaimedRoleMissing);
        Assert.False(vm.CanTokenSign);
        vm.TokenPin = "0000";

        await vm.SignWithTokenCommand.ExecuteAsync(null);

        // The command still runs, but stops with the missing-role text as the token error and
        // saves nothing.
        Assert.Equal(vm.ClaimedRoleMissingText, vm.TokenError);
        Assert.Null(vm.SavedPath);
        // A wrong PIN would have cost a try had the token been opened.
        var token = services.GetRequiredService<DemoToken>();
        // The PIN retry count for the demo serial is still 6, so the wrong PIN was never presented
        // to the token.
        Assert.Equal(6, token.Snapshot().RetriesOf(DemoToken.Serial)?.Pin);
    }
}
