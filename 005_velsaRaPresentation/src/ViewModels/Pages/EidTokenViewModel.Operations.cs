/*
 * Runs the card operations behind the token page's commands (sign test, PIN change, PIN unblock,
 * format) and rebuilds every visible text and card row from the current snapshot. Each operation
 * follows the same path: it validates the entries, copies the secrets into locals, clears the
 * input fields, sets its own ActionState to Running and renders. It then calls the token service
 * on a background task, posts the outcome back through _ui, and refreshes the token list. The
 * format commands set _formatMode, _revokeChecked and _showInitForm, which ShowFormatForm, RunInit
 * and Render later read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    [RelayCommand]
    private void RunTest()
    {
        // The selected card is the key owner; its valid signing certificate
        // supplies the key id, else its first key does.
        var token = SheetToken;
        // A missing selection or an empty PIN ignores the click. No running-state check is made
        // here, unlike the other operations.
        if (token == null || TestPin.Length == 0) return;
        var objects = _snapshot.ObjectsOf(token.Serial);
        // EidKeyPolicy picks the signing key id from the card's objects, or yields null when it
        // finds none.
        var signId = EidKeyPolicy.KeyId(EidKeyRole.Sign, objects);
        // A certificate qualifies only if its key id matches byte for byte and it is valid at the
        // injected clock's time.
        var cert = signId == null ? null
            : CertificatesOf(token.Serial).FirstOrDefault(
                c => c.KeyId.AsSpan().SequenceEqual(signId) && c.IsValid(_now()));
        // Falls back to the card's first key when no valid signing certificate exists; a card with
        // no keys at all does nothing.
        var keyId = cert?.KeyId ?? KeysOf(token.Serial).FirstOrDefault()?.Id;
        if (keyId is null) return;
        // The PIN is copied before the field is cleared, so the background task still holds it
        // while the entry box empties at once.
        var pin = TestPin;
        TestPin = string.Empty;
        _testState = ActionState.Running;
        Render();
        // The task is discarded on purpose, so the UI thread returns immediately and results
        // arrive only through the post below.
        _ = Task.Run(async () =>
        {
            ActionState outcome;
            try
            {
                bool passed = await _tokens.SignTestAsync(token.Serial, pin, keyId)
                    .ConfigureAwait(false);
                // A sign test that returns false counts as a failure with its own message,
                // separate from the thrown-error message.
                outcome = passed
                    ? ActionState.Done(TokenMessages.T(_l10n, "testOK"))
                    : ActionState.Failed(TokenMessages.T(_l10n, "testFail"));
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                outcome = ActionState.Failed(TokenMessages.Message(_l10n, ex));
            }
            // State changes go through _ui.Post because this code runs on a pool thread. The
            // refresh runs after the post whether the test passed or not.
            _ui.Post(() => { _testState = outcome; Render(); });
            await RefreshTokensAsync().ConfigureAwait(false);
        });
    }

    [RelayCommand]
    private void RunChange()
    {
        var token = SheetToken;
        if (token == null) return;
        // As for unblock, the new PIN is checked against the card's digit range and its
        // confirmation; an empty old PIN or a run already in progress ignores the click.
        if (OldPin.Length == 0 || !ValidDigits(NewPin, PinRange(token))
            || NewPin != NewPinConfirm || _changeState.IsRunning)
            return;
        var old = OldPin;
        var fresh = NewPin;
        // All three PIN fields are cleared only after both values have been copied into locals.
        OldPin = NewPin = NewPinConfirm = string.Empty;
        _changeState = ActionState.Running;
        Render();
        _ = Task.Run(async () =>
        {
            ActionState outcome;
            try
            {
                await _tokens.ChangePinAsync(token.Serial, old, fresh).ConfigureAwait(false);
                outcome = ActionState.Done(TokenMessages.T(_l10n, "changeDone"));
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                outcome = ActionState.Failed(TokenMessages.Message(_l10n, ex));
            }
            _ui.Post(() => { _changeState = outcome; Render(); });
            // The refresh follows both success and failure, so the card's retry counters and state
            // are reloaded either way.
            await RefreshTokensAsync().ConfigureAwait(false);
        });
    }

    [RelayCommand]
    private void RunUnblock()
    {
        var token = SheetToken;
        if (token == null) return;
        var range = PinRange(token);
        // The PUK and the new PIN must both fit the card's digit range, and the new PIN must equal
        // its confirmation.
        if (!ValidDigits(UnblockPuk, range) || !ValidDigits(UnblockPin, range)
            || UnblockPin != UnblockPinConfirm || _unblockState.IsRunning)
            return;
        var puk = UnblockPuk;
        var fresh = UnblockPin;
        // The PUK and both PIN fields are cleared before the service call begins.
        UnblockPuk = UnblockPin = UnblockPinConfirm = string.Empty;
        _unblockState = ActionState.Running;
        Render();
        _ = Task.Run(async () =>
        {
            ActionState outcome;
            try
            {
                await _tokens.UnblockPinAsync(token.Serial, puk, fresh).ConfigureAwait(false);
                outcome = ActionState.Done(TokenMessages.T(_l10n, "unblockDone"));
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                outcome = ActionState.Failed(TokenMessages.Message(_l10n, ex));
            }
            _ui.Post(() => { _unblockState = outcome; Render(); });
            await RefreshTokensAsync().ConfigureAwait(false);
        });
    }

    [RelayCommand]
    private void ChooseFormatMode(string mode)
    {
        // Any mode string other than "SameType" becomes AnyDomestic. Switching modes also resets
        // the revoke check, so it must be done again.
        _formatMode = mode == "SameType" ? TokenFormatMode.SameType : TokenFormatMode.AnyDomestic;
        _revokeChecked = false;
        Render();
    }

    /// <summary>
    /// Back to the plain format dialog: forgets the chosen format mode and
    /// the revoke check.
    /// </summary>
    [RelayCommand]
    private void ClearFormatMode()
    {
        _formatMode = null;
        _revokeChecked = false;
        Render();
    }

    [RelayCommand]
    private void RevokeCheck()
    {
        // The flag is set before the person extras load, so whatever those extras render already
        // sees the check as done.
        _revokeChecked = true;
        LoadPersonExtras();
    }

    [RelayCommand]
    private void ShowFormatForm()
    {
        // The form's organization defaults to the certificate's own one for
        // the same-type mode and falls back to the first known one.
        var token = SheetToken;
        // The ETSI id is null in AnyDomestic mode or without a token. The match then picks an
        // option whose Etsi is also null, if there is one.
        var etsi = _formatMode == TokenFormatMode.SameType && token != null
            ? IssuerOf(token.Serial)?.Organization?.Etsi
            : null;
        // Falls back to the first option; with no options the selection becomes null.
        SelectedFormatOrg = OrgOptions.FirstOrDefault(o => o.Etsi == etsi)
            ?? OrgOptions.FirstOrDefault();
        _showInitForm = true;
        Render();
    }

    [RelayCommand]
    private void RunInit()
    {
        var token = SheetToken;
        // A selected token takes priority, and the blank reader is used only when no token is
        // selected.
        var reader = token == null ? SheetBlankReader : null;
        if (token == null && reader == null) return;
        // PinRange receives a null token for blank readers, and the same range applies to both PIN
        // and PUK. A format already in progress ignores the click.
        var range = PinRange(token);
        if (!ValidDigits(InitPin, range) || InitPin != InitPinConfirm
            || !ValidDigits(InitPuk, range) || InitPuk != InitPukConfirm || _initState.IsRunning) return;
        // The label follows the rule of the issuer the card is formatted for.
        var serial = token?.Serial;
        var issuer = FormatIssuer(token);
        var label = RuleLabel(issuer, serial);
        var pin = InitPin;
        var puk = InitPuk;
        // The organisation id is captured before the task starts, so the post below stores the
        // value that applied when the user clicked.
        var org = issuer.Organization?.Etsi;
        _initState = ActionState.Running;
        Render();
        _ = Task.Run(async () =>
        {
            ActionState outcome;
            try
            {
                await _tokens.InitializeAsync(serial, reader, label, pin, puk).ConfigureAwait(false);
                outcome = ActionState.Done(TokenMessages.T(_l10n, "initDone"));
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                outcome = ActionState.Failed(TokenMessages.Message(_l10n, ex));
            }
            _ui.Post(() =>
            {
                // These run on the UI thread and only after a successful initialize; a failure
                // keeps the form open with its entries.
                if (outcome.Kind == OpState.OutcomeOk)
                {
                    // The form closes and its PIN and PUK entries are wiped only on success.
                    _showInitForm = false;
                    ClearInit();
                    // The certificate sheet later preselects the organisation this token was formatted for.
                    _formatChoice = serial is null ? null : (serial, org);
                }
                _initState = outcome;
                Render();
            });
            await RefreshTokensAsync().ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Clears the PIN and PUK entries together with their confirmations.
    /// </summary>
    private void ClearInit() =>
        InitPin = InitPinConfirm = InitPuk = InitPukConfirm = string.Empty;

    /// <summary>
    /// Only two or more options give the user a real choice, so a single option hides the picker.
    /// </summary>
    public bool HasOrgOptions => OrgOptions.Count > 1;

    /// <summary>
    /// Builds a new list on every read.
    /// </summary>
    public IReadOnlyList<string> TokenSerials =>
        [.. _snapshot.Tokens.Select(t => t.Serial)];

    private void Render()
    {
        var l = _l10n;
        Title = TokenMessages.T(l, "title");
        Subtitle = TokenMessages.T(l, "subtitle");
        RefreshLabel = TokenMessages.T(l, "refresh");
        CloseLabel = TokenMessages.T(l, "close");
        CancelLabel = TokenMessages.T(l, "cancel");
        BackLabel = l.GetString("Common_Back");
        PinLabel = TokenMessages.T(l, "pin");
        NotBundledText = _tokens.IsAvailable ? string.Empty : TokenMessages.T(l, "notBundled");
        NoTokenText = TokenMessages.T(l, "noToken");
        // The no-token hint needs the library to be available and no entry of our own. Foreign
        // entries do not count.
        ShowNoToken = _tokens.IsAvailable && !_snapshot.Entries.Any(e => !e.IsForeign);
        ShowNoForeignToken = _tokens.IsAvailable && _snapshot.ForeignTokens.Count == 0;
        // HasOrgOptions is computed, so its change has to be raised by hand.
        OnPropertyChanged(nameof(HasOrgOptions));
        RenderCards();
        var entry = Current;
        var token = TokenOf(entry);
        HasToken = token != null;
        var foreign = entry?.ForeignSerial is { } fs ? _snapshot.ForeignOf(fs) : null;
        IsForeignSelected = foreign != null;
        // A selected entry that is neither our token nor a foreign one is treated as a blank card.
        IsBlankSelected = entry != null && token == null && foreign == null;
        UnrecognizedText = TokenMessages.T(l, "unrecognized");

        // The detail, foreign, action and sheet sections render after the cards, from the same
        // entry and token.
        RenderDetails(token);
        RenderForeign(foreign);
        RenderActions(entry, token);
        RenderSheet();
    }

    /// <summary>
    /// The tokens as card rows: the issuer is each card's headline, followed
    /// by the serial, the token's label and a certificate-state pill. Our
    /// and foreign tokens render into their own lists.
    /// </summary>
    private void RenderCards()
    {
        var l = _l10n;
        var selected = Current;
        var ours = new List<TokenCardRow>();
        var foreign = new List<TokenCardRow>();
        // Counted once so each entry can tell whether it is alone in its group.
        int ourCount = _snapshot.Entries.Count(e => !e.IsForeign);
        foreach (var entry in _snapshot.Entries)
        {
            // A row is flagged onlyCard when its group holds exactly one card or when it is the
            // selection. For example, with two of our tokens and one foreign token, the foreign
            // row is always flagged, while our rows are flagged only when selected.
            bool onlyCard = (entry.IsForeign ? _snapshot.ForeignTokens.Count : ourCount) == 1
                || Equals(entry, selected);
            if (entry.Serial is { } serial)
            {
                var token = TokenOf(entry);
                var state = CertState(serial);
                var issuer = IssuerOf(serial);
                // With an issuer, the headline is the organisation name, or "personalToken" when
                // the issuer has no organisation. Without an issuer, it reads "statusNoCert" if
                // the card has no certificate, else "issuerUnknown".
                string headline = issuer != null
                    ? issuer.Organization?.Name ?? TokenMessages.T(l, "personalToken")
                    : TokenMessages.T(l, state.Kind == EidCertStateKind.None
                        ? "statusNoCert" : "issuerUnknown");
                var parts = new List<string>();
                if (issuer?.Organization != null)
                    parts.Add(TokenMessages.T(l, "orgToken"));
                if (!string.IsNullOrEmpty(token?.Label))
                    parts.Add(token.Label);
                if (state.Kind == EidCertStateKind.Valid && state.Until is { } until)
                    parts.Add(TokenMessages.F(l, "statusValidUntil", Date(until)));
                var sub = string.Join(" · ", parts);
                // Valid and Unknown states get the Accent tint for personal cards and Warn for
                // organisation cards. Every other state is tinted Idle.
                var tint = state.Kind is EidCertStateKind.Valid
                    or EidCertStateKind.Unknown
                    ? issuer?.Organization == null ? "Accent" : "Warn"
                    : "Idle";
                var (pill, pillTint) = Pill(state);
                // A row with no token object counts as initialized, because of the "?? true"
                // default.
                ours.Add(new TokenCardRow(
                    entry.Id, headline, sub, serial,
                    issuer?.Organization == null ? "\uE77B" : "\uE821", tint,
                    pill, pillTint, token?.IsInitialized ?? true, onlyCard));
            }
            else if (entry.ForeignSerial is { } fserial)
            {
                var found = _snapshot.ForeignOf(fserial);
                // A foreign card is headed by its issuer, else by its label and model joined,
                // skipping empty parts. When all of these are empty, the generic "foreignToken"
                // text is used.
                string head = found != null
                    ? ForeignIssuer(found) ?? string.Join(" · ",
                        new[] { found.Label, found.Model }.Where(s => s.Length > 0))
                    : string.Empty;
                foreign.Add(new TokenCardRow(
                    entry.Id,
                    head.Length > 0 ? head : TokenMessages.T(l, "foreignToken"),
                    string.Empty, fserial, "\uE72E", "Idle", string.Empty,
                    "Idle", false, onlyCard));
            }
            else
            {
                // Blank cards are listed with our own cards and show the reader name in place of a
                // serial.
                ours.Add(new TokenCardRow(
                    entry.Id, TokenMessages.T(l, "blankToken"), string.Empty,
                    entry.Reader ?? string.Empty, "\uE7BA", "Warn", string.Empty,
                    "Idle", false, onlyCard));
            }
        }
        // Both lists are rebuilt in full on every render and swapped into the bound collections.
        Replace(Cards, ours);
        Replace(ForeignCards, foreign);
    }

    /// <summary>The label and tint of a certificate-state pill.</summary>
    private (string Label, string Tint) Pill(EidCertState state) =>
        state.Kind switch
        {
            EidCertStateKind.Valid => (TokenMessages.T(_l10n, "statusValid"), "OK"),
            EidCertStateKind.Revoked => (TokenMessages.T(_l10n, "statusRevoked"), "Bad"),
            EidCertStateKind.Expired => (TokenMessages.T(_l10n, "statusExpired"), "Bad"),
            EidCertStateKind.None => (TokenMessages.T(_l10n, "statusNoCert"), "Idle"),
            _ => (TokenMessages.T(_l10n, "statusUnknown"), "Idle"),
        };
}
