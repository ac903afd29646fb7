/*
 * Drives the tokens page, mostly through TokensViewModel.Eid. The card readers come from the
 * _readers array, which the presence watcher polls, so a test changes the card in the reader by
 * assigning a new array. Changes from the page side go through the inline dispatcher with Do, and
 * results that arrive in the background are awaited with Until. Each test instance builds its own
 * provider and its own token record file, turns demo mode on in the constructor and turns it off
 * in Dispose. Tests that change the card's PIN end with a Card.Login using the new PIN, which
 * confirms the change on the card itself.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Infrastructure.Demo;
using velsaRa.Infrastructure.Tokens.OpenSc;
using velsaRa.Presentation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;
using velsaRa.Stubs.Portal;
using velsaRa.Tests.Portal;
using Xunit;

namespace velsaRa.Tests.Presentation;

/// <summary>
/// The tokens page's jobs through TokensViewModel, built as AppHost builds it, in demo mode (the demo
/// card stands in for the eID card) against a stand-in portal of its own. Demo mode is process-wide,
/// hence the DemoMode collection.
/// </summary>
[Collection("DemoMode")]
public sealed class TokensPageTests : IClassFixture<PortalFixture>, IDisposable
{
    private readonly PortalFixture _fx;
    /// <summary>
    /// Runs posted actions inline. Its Posting flag shows whether code is running inside a post,
    /// which the format test uses.
    /// </summary>
    private readonly InlineDispatcher _ui = new();
    private readonly ServiceProvider _sp;
    private readonly TokensViewModel _vm;
    /// <summary>
    /// The reader list that the presence watcher polls. Assigning a new array makes it look as if a
    /// different card is in the reader.
    /// </summary>
    private string[] _readers = ["reader|card"];

    public TokensPageTests(PortalFixture fx)
    {
        _fx = fx;
        // Demo mode is switched on before any service is resolved, and it is switched off again in
        // Dispose.
        DemoMode.IsActive = true;
        // Each test instance gets a fresh records file, so pending writes and remembered issuers
        // from one test never reach another.
        var records = Path.Combine(Path.GetTempPath(), "velsaRa-tests", Guid.NewGuid().ToString("N"), "tokens.json");
        _sp = fx.Services(s => s
            .AddPresentation(new ConfigurationBuilder().Build())
            .AddSingleton<ILocalizationService, LocalizationService>()
            .AddSingleton<IUiDispatcher>(_ui)
            .AddSingleton<ITokenRecordStore>(new TokenRecordStore(records))
            // The card readers are the host's: the watcher polls this list instead of PC/SC.
            .AddSingleton<ITokenPresenceWatcher>(new TokenPresenceWatcher(() => _readers)));
        _vm = _sp.GetRequiredService<TokensViewModel>();
    }

    public void Dispose()
    {
        // The view model is disposed before the provider that built it. Demo mode is then switched
        // off for the next tests in the collection.
        _vm.Dispose();
        _sp.Dispose();
        DemoMode.IsActive = false;
    }

    private EidTokenViewModel Eid => _vm.Eid;
    private ILocalizationService L => _sp.GetRequiredService<ILocalizationService>();
    /// <summary>
    /// The demo card itself. Tests call it directly to set up the PIN state or to check it.
    /// </summary>
    private DemoToken Card => _sp.GetRequiredService<DemoToken>();

    /// <summary>
    /// Runs the action through the inline dispatcher, the way code on the UI thread would run it.
    /// </summary>
    private void Do(Action action) => _ui.Post(action);

    /// <summary>
    /// Checks the condition every 50 ms, up to 300 times (about 15 seconds), and then asserts it. A
    /// timeout therefore fails with the condition still false.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// Waits until the scan has finished and has found exactly one card.
    /// </summary>
    private async Task ScanAsync()
    {
        await _vm.ScanTokensCommand.ExecuteAsync(null);
        await Until(() => !_vm.IsScanningTokens && Eid.Cards.Count == 1);
    }

    [Fact]
    public async Task Scan_lists_the_demo_token_selecting_it_fills_the_details_and_a_card_change_rescans()
    {
        Assert.Equal(L.GetString("Demo_Badge_Hint"), _vm.DemoHint);
        await ScanAsync();
        Assert.Equal(DemoToken.Serial, Eid.Cards[0].Serial);

        // Selecting the card by its Id fills the details at once, so the assertions below need no
        // waiting.
        Do(() => Eid.SelectCommand.Execute(Eid.Cards[0].Id));
        Assert.True(Eid.HasToken);
        Assert.False(Eid.ShowNoToken);
        Assert.Equal(DemoToken.Serial, Eid.SerialValue);
        // A fresh demo card shows six retries out of six.
        Assert.Equal(L.F("retries", 6, 6), Eid.RetriesText);
        Assert.Equal(["auth", "sign"], Eid.CertRows.Select(r => r.Role));
        // Both the auth row and the sign row hold a certificate with a serial and the OK pill.
        Assert.All(Eid.CertRows, r => Assert.True(r.HasCert && r.Serial.Length > 0 && r.PillVariant == "OK"));

        // Another card in the reader: the watcher reports it and the page reads the tokens again.
        Card.Initialize("eID", "1234", "12345678");
        _readers = ["reader|other card"];
        await Until(() => Eid.CertRows.Count == 0 && Eid.ShowNoObjects);
    }

    [Fact]
    public async Task Test_sheet_signs_with_the_right_pin_and_reports_a_wrong_one_with_the_retries_left()
    {
        await ScanAsync();
        // Opens the test sheet. Its action stays unavailable until a PIN is typed.
        Do(() => Eid.OpenCommand.Execute("Test"));
        Assert.True(Eid.IsSheetOpen && Eid.IsTestSheet && !Eid.IsPinSheet);
        Assert.Equal(Eid.TestActionLabel, Eid.SheetTitle);
        Assert.False(Eid.CanRunTest);

        Do(() => Eid.TestPin = "1234");
        Assert.True(Eid.CanRunTest);
        Do(() => Eid.RunTestCommand.Execute(null));
        // The test signature runs in the background, so its result has to be awaited.
        await Until(() => Eid.TestResultOk == L.T("testOK"));

        // A wrong PIN reports the incorrect-PIN error, and the retries then drop from six to five.
        Do(() => { Eid.TestPin = "0000"; Eid.RunTestCommand.Execute(null); });
        await Until(() => Eid.TestResultError == L.T("errPINIncorrect"));
        await Until(() => Eid.RetriesText == L.F("retries", 5, 6));

        Do(() => Eid.CloseCommand.Execute(null));
        // Closing clears both the sheet flag and the test-sheet flag.
        Assert.False(Eid.IsSheetOpen || Eid.IsTestSheet);
    }

    [Fact]
    public async Task Pin_change_needs_a_valid_confirmed_new_pin_and_changes_the_card_pin()
    {
        await ScanAsync();
        Do(() => Eid.OpenCommand.Execute("Pin"));
        Assert.True(Eid.ShowChangeForm && !Eid.ShowUnblockForm);

        // A three-digit new PIN is refused even when it is confirmed.
        Do(() => { Eid.OldPin = "1234"; Eid.NewPin = "987"; Eid.NewPinConfirm = "987"; });
        Assert.False(Eid.CanChange);
        // A four-digit PIN with a different confirmation is refused as well.
        Do(() => { Eid.NewPin = "9876"; Eid.NewPinConfirm = "9875"; });
        Assert.False(Eid.CanChange);
        // The command itself refuses an unconfirmed PIN, as a key press can reach it past the button.
        Do(() => Eid.RunChangeCommand.Execute(null));
        Assert.False(Eid.IsChangeRunning);
        // The refused command leaves the typed PIN as it was.
        Assert.Equal("9876", Eid.NewPin);
        Do(() => Eid.NewPinConfirm = "9876");
        Assert.True(Eid.CanChange);

        Do(() => Eid.RunChangeCommand.Execute(null));
        await Until(() => Eid.ChangeResultOk == L.T("changeDone"));
        // Login throws if the card's PIN did not change, so this line checks the result on the
        // card.
        Card.Login("9876");
    }

    [Fact]
    public async Task A_locked_pin_is_unblocked_with_the_puk()
    {
        // Six wrong logins use up all six retries and lock the PIN before the page scans.
        for (int i = 0; i < 6; i++)
            Assert.Throws<EidTokenException>(() => Card.Login("0000"));
        await ScanAsync();
        // With the PIN locked, the test action is unavailable and the PIN action becomes unblock.
        Assert.False(Eid.CanTestAction);
        Assert.Equal(L.T("unblockTitle"), Eid.PinActionLabel);

        Do(() => Eid.OpenCommand.Execute("Pin"));
        Assert.True(Eid.ShowUnblockForm && !Eid.ShowChangeForm);
        Do(() => { Eid.UnblockPuk = "11111111"; Eid.UnblockPin = Eid.UnblockPinConfirm = "2468"; });
        Assert.True(Eid.CanUnblock);
        Do(() => Eid.RunUnblockCommand.Execute(null));
        // A wrong PUK reports its error together with the PUK retries left, five here.
        await Until(() => Eid.UnblockResultError == L.T("errPUKIncorrect") + " (5)");

        Do(() => { Eid.UnblockPuk = "12345678"; Eid.UnblockPin = Eid.UnblockPinConfirm = "2468"; });
        Do(() => Eid.RunUnblockCommand.Execute(null));
        // After a successful unblock, the page shows the change form again.
        await Until(() => Eid.UnblockResultOk == L.T("unblockDone") && Eid.ShowChangeForm);
        // The card now accepts the PIN set during the unblock.
        Card.Login("2468");
    }

    [Fact]
    public async Task Format_asks_for_the_type_then_revocation_first_and_keeps_the_pin_rules()
    {
        await _fx.SignInAsync(_sp);
        await ScanAsync();
        Do(() => Eid.OpenCommand.Execute("Format"));
        Assert.True(Eid.IsFormatSheet && Eid.ShowChooseType && !Eid.ShowInitConfirm);

        // Choosing AnyDomestic leads to the revoke-first step instead of straight to the
        // confirmation.
        Do(() => Eid.ChooseFormatModeCommand.Execute("AnyDomestic"));
        Assert.True(Eid.ShowRevokeFirst && !Eid.ShowChooseType);
        Do(() => Eid.RevokeCheckCommand.Execute(null));
        // The card's certificates are not revoked at the portal yet, so the check reports them as
        // still active.
        await Until(() => Eid.RevokeCheckError == L.T("stillActive"));

        // The person revokes the card's certificates at the portal; the check then lets the format on.
        var revoked = Card.Objects().Where(o => o.Kind == EidObjectKind.Certificate)
            .Select(o => new IssuedCertificate(X509CertificateLoader.LoadCertificate(o.Value!), "SIGN", DemoToken.Serial, null) { IsRevoked = true })
            .ToList();
        // The revoked copies are added under the Gate lock and removed again in finally, so the
        // shared portal state is restored.
        lock (_fx.Portal.State.Gate) _fx.Portal.State.Issued.AddRange(revoked);
        try
        {
            Do(() => Eid.RevokeCheckCommand.Execute(null));
            await Until(() => Eid.ShowInitConfirm);
        }
        finally
        {
            // RemoveAll with revoked.Contains removes exactly the entries added above.
            lock (_fx.Portal.State.Gate) _fx.Portal.State.Issued.RemoveAll(revoked.Contains);
        }

        Do(() => Eid.ShowFormatFormCommand.Execute(null));
        Assert.True(Eid.ShowInitFormPanel);
        // A three-digit PIN blocks the run even though the PUK is valid and confirmed.
        Do(() => { Eid.InitPin = Eid.InitPinConfirm = "123"; Eid.InitPuk = Eid.InitPukConfirm = "87654321"; });
        Assert.False(Eid.CanRunInit);
        Do(() => { Eid.InitPin = "4321"; Eid.InitPinConfirm = "4322"; });
        // A confirmation that differs from the PIN shows the mismatch text.
        Assert.Equal(L.T("mismatch"), Eid.MismatchText);
        Assert.False(Eid.CanRunInit);
        Do(() => Eid.InitPinConfirm = "4321");
        Assert.True(Eid.CanRunInit);

        // Every change the format reports reaches the page on the UI thread (x:Bind sets the PIN boxes there).
        var offUi = new List<string?>();
        // Records any property change raised while the dispatcher is not inside a post. The list
        // must stay empty.
        Eid.PropertyChanged += (_, e) => { if (!InlineDispatcher.Posting) lock (offUi) offUi.Add(e.PropertyName); };
        Do(() => Eid.RunInitCommand.Execute(null));
        await Until(() => Eid.ShowFormatDone && Eid.FormatDoneText == L.T("initDone"));
        // After the format the card holds no objects.
        await Until(() => Eid.ShowNoObjects);
        // The PIN and PUK that were typed are cleared after the format.
        Assert.Equal("", Eid.InitPin + Eid.InitPuk);
        lock (offUi) Assert.Empty(offUi);
        // The card's PIN is now the one set during the format.
        Card.Login("4321");
    }

    [Fact]
    public async Task Issuance_writes_the_portal_certificates_remembers_the_issuer_and_resumes_a_failed_write()
    {
        var records = _sp.GetRequiredService<ITokenRecordStore>();
        var codes = new List<string>();
        // The flag is set only just before renewal, so the first issuance runs normally.
        bool failWrite = false;
        Eid.PropertyChanged += (_, e) =>
        {
            // Collects every verification code that is not empty, one for each issuance started.
            if (e.PropertyName == nameof(Eid.VerificationCode) && Eid.VerificationCode.Length > 0)
                codes.Add(Eid.VerificationCode);
        };
        // The session ends as the write step starts, so the write fails after the portal issued.
        Eid.IssueSteps.CollectionChanged += (_, _) =>
        {
            // Index 4 is the fifth step, the write. The flag is cleared before the sessions are
            // dropped, so only one write fails.
            if (failWrite && Eid.IssueSteps.Count == 5 && Eid.IssueSteps[4].Running)
            {
                failWrite = false;
                _fx.Portal.State.DropSessions();
            }
        };
        // The sorted hex serials of the unrevoked portal certificates issued to the demo card.
        string[] OnPortal() => [.. _fx.Portal.State.Issued.Where(c => c.TokenSerial == DemoToken.Serial && !c.IsRevoked).Select(c => c.SerialHex).Order()];
        // True when the card's rows show exactly the portal's current certificates.
        bool HoldsPortalCertificates() => Eid.CertRows.Select(r => r.Serial).Order().SequenceEqual(OnPortal());

        // Starts from a freshly initialized card with PIN 1234 and PUK 12345678, so the state left
        // by earlier tests does not matter.
        Card.Initialize("eID", "1234", "12345678");
        await _fx.SignInAsync(_sp);
        await ScanAsync();
        var org = _fx.Portal.State.Seed.Organizations[0];

        // First issuance, for an organization.
        Do(() => Eid.OpenCommand.Execute("Certificate"));
        // The issue form shows an organization picker for this first issuance.
        await Until(() => Eid.ShowIssueForm && Eid.ShowOrgPicker);
        Do(() => { Eid.SelectedIssueOrg = Eid.OrgOptions.Single(o => o.Etsi == org.Etsi); Eid.IssuePin = "1234"; });
        Assert.True(Eid.CanIssue);
        Do(() => Eid.StartIssueCommand.Execute(null));
        await Until(() => Eid.ShowIssued);
        // After one issuance there is exactly one code, and it has five digits.
        Assert.Matches("^[0-9]{5}$", Assert.Single(codes));
        // The record store remembers the chosen organization as the card's issuer.
        Assert.Equal(org.Etsi, records.Issuer(DemoToken.Serial)?.Organization?.Etsi);
        // The rows refresh to the two issued certificates, and the organization name is shown in
        // its mn form.
        await Until(() => HoldsPortalCertificates() && Eid.CertRows.Count == 2 && Eid.IssuedOrgValue == org.NameIn("mn"));
        // The token reader finds the card's certificates among the person's, with their organization.
        var listed = (await _sp.GetRequiredService<ICitizenCertificateService>().ListAsync()).Value!.Certificates;
        // TokenCertificateScope.Find matches each certificate on the card to the listed
        // certificate and reports that certificate's organization.
        Assert.All(Card.CertificateRows(), r => Assert.Equal(org.Etsi, TokenCertificateScope.Find(r.Certificate, listed)?.Organization?.Etsi));

        // Renewal: the portal names the certificates it supersedes, and the write fails and is resumed.
        string[] first = OnPortal();
        Do(() => Eid.OpenCommand.Execute("Certificate"));
        // A card that already holds certificates asks for the renewal to be confirmed first.
        await Until(() => Eid.ShowRenewConfirm);
        Do(() => Eid.ConfirmRenewCommand.Execute(null));
        // On renewal the scope is locked to the earlier issuer, so no picker is shown.
        await Until(() => Eid.ShowIssueForm && Eid.ShowScopeLocked);
        failWrite = true;
        Do(() => { Eid.IssuePin = "1234"; Eid.StartIssueCommand.Execute(null); });
        // The portal names the certificates it will supersede before it issues new ones.
        await Until(() => Eid.ShowSupersede && Eid.SupersedeText.Length > 0);
        // The flow waits for the answer just after it shows the question, so the click is repeated until taken.
        await Until(() => { Do(() => Eid.ContinueSupersedeCommand.Execute(null)); return !Eid.ShowSupersede; });
        // The write failed, so the page offers a retry and a pending record remains in the store.
        await Until(() => Eid.ShowWriteRetry);
        Assert.NotNull(records.Pending(DemoToken.Serial, DateTimeOffset.UtcNow));

        // A new sign-in replaces the sessions that were dropped, before the write is resumed.
        await _fx.SignInAsync(_sp);
        Do(() => Eid.IssuePin = "1234");
        // Resuming the write needs the PIN again.
        Assert.True(Eid.CanRewrite);
        Do(() => Eid.ResumeWriteCommand.Execute(null));
        await Until(() => Eid.ShowIssued);
        Assert.Null(records.Pending(DemoToken.Serial, DateTimeOffset.UtcNow));
        // Resuming writes the certificates already issued without starting another issuance, so
        // there are still only two codes.
        Assert.Equal(2, codes.Count);
        // None of the first issuance's certificates are still valid on the portal, because the
        // renewal superseded them.
        await Until(() => HoldsPortalCertificates() && !OnPortal().Intersect(first).Any());
    }

    [Fact]
    public async Task A_language_switch_renders_the_texts_again()
    {
        await ScanAsync();
        // The title starts in the default language.
        string mongolian = Eid.Title;
        Assert.Equal(L.T("title"), mongolian);

        // The culture is switched through the dispatcher. The title, the certificate pill and the
        // demo hint must then show the English texts.
        Do(() => L.SetCulture(LocalizationService.English));
        Assert.Equal(L.T("title"), Eid.Title);
        Assert.NotEqual(mongolian, Eid.Title);
        Assert.Equal(L.T("statusValid"), Eid.CertRows[0].PillText);
        Assert.Equal(L.GetString("Demo_Badge_Hint"), _vm.DemoHint);
    }
}
