/*
 * Renders the token page's display properties from the current card snapshot, the issuance records
 * and the issue state machine. RenderDetails builds the key-pair rows by role, plus a summary of
 * leftover objects. RenderForeign and ForeignCertLine describe a non-compatible token from its raw
 * certificates. RenderActions and RenderCertificateSheet turn token state and the current issue
 * step into labels, visibility flags and the first applicable reason an action is unavailable.
 * Each render method sets its properties again from the current state rather than patching earlier
 * values, so the methods can be called again whenever state or language changes.
 */
namespace velsaRa.Presentation.ViewModels.Pages;

using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    /// <summary><b>Populates the form fields</b> for a card with a live session.</summary>
    private void RenderDetails(EidTokenInfo? token)
    {
        // Labels are set before the null check, so they are localized even when no card is
        // selected.
        ILocalizationService l = _l10n;
        SerialLabel = TokenMessages.T(l, "serial");
        ManufacturerLabel = TokenMessages.T(l, "manufacturer");
        IssuedOrgLabel = TokenMessages.T(l, "issuedOrg");
        OrgCheckedOnSignText = TokenMessages.T(l, "orgCheckedOnSign");
        NotInitializedText = TokenMessages.T(l, "notInitialized");
        CertsHeading = TokenMessages.T(l, "tokenCertsHeading");
        NoObjectsText = TokenMessages.T(l, "noObjects");

        if (token is null)
        {
            // With no token, the rows and every section flag are cleared and the method returns
            // before any snapshot lookup by serial.
            Replace(CertRows, Array.Empty<TokenCertRow>());
            ShowCertsSection = ShowNoObjects
                = ShowNotInitialized
                = ShowOrgCheckedOnSign
                = ShowIssuedOrg
                = false;
            OtherObjectsText = RetriesText = string.Empty;
            return;
        }

        SerialValue = token.Serial;
        // Empty parts are dropped so no stray separator shows: manufacturer "A" with an empty
        // model gives "A", and both present give "A · B".
        ManufacturerValue = string.Join(
            " · ",
            new[] { token.Manufacturer, token.Model }.Where(s => s.Length > 0));

        TokenIssuer? issuer = IssuerOf(token.Serial);
        ShowIssuedOrg = issuer is not null;
        // An issuer without an organization is shown as a personal issuer; the org-checked note
        // only appears when an organization exists.
        IssuedOrgValue = issuer is null
            ? string.Empty
            : issuer.Organization?.Name ?? TokenMessages.T(l, "personalIssuer");
        ShowOrgCheckedOnSign = issuer?.Organization is not null;

        EidPinRetries? retries = _snapshot.RetriesOf(token.Serial);
        // Both counts are needed to show the retries; if either is missing and more than one card
        // is connected, an "unknown" text is shown instead, otherwise nothing.
        if (retries?.Pin is int p && retries.Puk is int k)
        {
            RetriesText = TokenMessages.F(l, "retries", p, k);
        }
        else if (token.IsInitialized && _snapshot.Cards.Count > 1)
        {
            RetriesText = TokenMessages.T(l, "retriesUnknown");
        }
        else
        {
            RetriesText = string.Empty;
        }

        ShowNotInitialized = !token.IsInitialized;
        ShowCertsSection = token.IsInitialized;

        IReadOnlyList<EidTokenObject> objects = _snapshot.ObjectsOf(token.Serial);
        List<EidTokenCertificate> certificates = CertificatesOf(token.Serial);
        List<EidTokenObject> keys = KeysOf(token.Serial);
        // Lowercase hex ids of every certificate's key and every key object, compared ordinally;
        // used below to find which policy ids actually exist on the card.
        HashSet<string> present = certificates.Select(c => c.KeyIdHex)
            .Concat(keys.Select(k => k.IdHex))
            .ToHashSet(StringComparer.Ordinal);

        // The pairs, in the role order the key policy declares.
        List<TokenCertRow> pairRows = [];
        // Collects the ids claimed by a role row, so the same certificate or key is not listed
        // again under other objects.
        HashSet<string> used = new(StringComparer.Ordinal);
        foreach (EidKeyRole role in EidKeyPolicy.Roles)
        {
            // The policy's own choice from the token objects wins; otherwise the primary id is
            // tried before the staged id, and the first one found among present objects is used. A
            // role with neither is skipped and gets no row.
            byte[]? id = EidKeyPolicy.KeyId(role, objects)
                ?? new[] { EidKeyPolicy.Primary.Id(role), EidKeyPolicy.Staged.Id(role) }
                    .FirstOrDefault(i => present.Contains(Convert.ToHexString(i).ToLowerInvariant()));
            if (id is null)
            {
                continue;
            }
            // Lowercased because Convert.ToHexString returns uppercase while the stored ids are
            // matched ordinally: bytes 0x0A 0x01 become "0A01" and then "0a01".
            string idHex = Convert.ToHexString(id).ToLowerInvariant();
            used.Add(idHex);
            EidTokenCertificate? cert = certificates.FirstOrDefault(c => c.KeyIdHex == idHex);
            EidTokenObject? key = keys.FirstOrDefault(k => k.IdHex == idHex);
            string roleKey = role == EidKeyRole.Auth ? "auth" : "sign";

            // With a certificate, shows "start – end" with a dash for a missing date; without one,
            // shows a dash if a key exists and the no-key text if neither exists.
            string validity = cert is not null
                ? $"{(cert.NotBefore is { } notBefore ? Date(notBefore) : "—")} – {(cert.NotAfter is { } notAfter ? Date(notAfter) : "—")}"
                : key is null ? TokenMessages.T(l, "noKey") : "—";
            (string badge, string tone) = cert switch
            {
                null => (TokenMessages.T(l, "statusNoCert"), "Idle"),
                { Revoked: true } => (TokenMessages.T(l, "statusRevoked"), "Bad"),
                _ when !cert.IsValid(_now()) => (TokenMessages.T(l, "statusExpired"), "Bad"),
                _ => (TokenMessages.T(l, "statusValid"), "OK"),
            };
            // Expanded is read from _expandedRoles by role key, so a row that was open stays open
            // when the page is rendered again.
            pairRows.Add(new TokenCertRow(
                Role: roleKey,
                Title: TokenMessages.T(l, role == EidKeyRole.Auth ? "roleAuth" : "roleSign"),
                Glyph: role == EidKeyRole.Auth ? "\uE8D7" : "\uE70F",
                Dates: validity,
                Serial: cert?.SerialHex ?? string.Empty,
                PillText: badge,
                PillVariant: tone,
                Expanded: _expandedRoles.Contains(roleKey),
                HasCert: cert is not null,
                Holder: cert is null ? string.Empty : HolderText(cert),
                KeyText: key is null ? TokenMessages.T(l, "noKey") : KeyText(key),
                ObjectId: idHex,
                SubjectDn: cert?.Subject ?? string.Empty,
                IssuerDn: cert?.IssuerDn ?? string.Empty));
        }
        // Rows are replaced in one step with the full list built in policy role order.
        Replace(CertRows, pairRows);

        // What the pair list does not show: foreign certificates and non-standard key objects, by id.
        List<EidTokenCertificate> others = [.. certificates.Where(c => !used.Contains(c.KeyIdHex))];
        // Leftovers are the objects whose id was not claimed by any role above.
        List<EidTokenObject> otherKeys = [.. keys.Where(k => !used.Contains(k.IdHex))];
        // The empty-card text is shown only for an initialized token with no role rows and no
        // leftovers; an uninitialized token shows its own text instead.
        ShowNoObjects = token.IsInitialized
            && pairRows.Count == 0 && others.Count == 0 && otherKeys.Count == 0;
        // Header with the total count, then one line per leftover, certificates before keys: one
        // certificate and two keys give "(3)" followed by three lines.
        OtherObjectsText = others.Count + otherKeys.Count == 0
            ? string.Empty
            : $"{TokenMessages.T(l, "otherObjects")} ({others.Count + otherKeys.Count})\n" +
              string.Join(
                  "\n",
                  others.Select(c => $"{TokenMessages.T(l, "certificate")} · {c.Subject} · serial {c.SerialHex} · id {c.KeyIdHex}")
                      .Concat(otherKeys.Select(k => $"{TokenMessages.T(l, "key")} · {KeyText(k)} · id {k.IdHex}")));
    }

    /// <summary>The holder's name in title case under the Mongolian culture, followed by the
    /// subject serial.</summary>
    private static string HolderText(EidTokenCertificate cert)
    {
        // Each part is lowercased before title casing because ToTitleCase leaves all-capital words
        // unchanged, so an all-capitals surname would otherwise stay in capitals.
        CultureInfo culture = CultureInfo.GetCultureInfo("mn-MN");
        string person = string.Join(' ', new[] { cert.Surname, cert.GivenName }
            .Where(s => !string.IsNullOrEmpty(s))
            .Select(s => culture.TextInfo.ToTitleCase(s.ToLower(culture))));
        // If neither surname nor given name is present, falls back to the common name and then to
        // the full subject; a missing subject serial is then left off without a separator.
        string name = person.Length > 0 ? person : cert.CommonName ?? cert.Subject;
        return string.Join(" · ", new[] { name, cert.SubjectSerial }
            .Where(s => !string.IsNullOrEmpty(s)));
    }

    /// <summary>A key object's algorithm and protection lines as shown.</summary>
    private string KeyText(EidTokenObject key)
        => (key.KeyType == "EC" ? "P-256" : key.KeyType) + " · "
           + TokenMessages.T(_l10n, "keyProtected");

    /// <summary>Shows a non-compatible token: its serial, make and the certificates it carries.</summary>
    private void RenderForeign(EidForeignToken? foreign)
    {
        // The info text is set before the null check so it is localized in both cases.
        ILocalizationService l = _l10n;
        ForeignInfoText = TokenMessages.T(l, "foreignInfo");
        if (foreign is null)
        {
            ForeignManufacturerValue = ForeignSerialValue = ForeignCertsText = string.Empty;
            return;
        }
        ForeignSerialValue = foreign.Serial;
        // Same empty-part filtering as the compatible token, with the label placed first.
        ForeignManufacturerValue = string.Join(
            " · ",
            new[] { foreign.Label, foreign.Manufacturer, foreign.Model }.Where(s => s.Length > 0));
        // Certificates that fail to parse yield null and are filtered out; if none parse, the
        // no-certificates text is shown.
        List<string> lines = [.. foreign.Certificates.Select(ForeignCertLine).Where(l => l is not null)];
        ForeignCertsText = lines.Count == 0
            ? TokenMessages.T(l, "foreignNoCerts")
            : string.Join("\n", lines);
    }

    /// <summary><b>One line per certificate</b>: its subject, its issuer and its validity.
    /// Null when the object is not a readable certificate.</summary>
    private string? ForeignCertLine(byte[] der)
    {
        // Only CryptographicException is caught, so a malformed certificate gives null instead of
        // aborting the whole foreign rendering.
        try
        {
            using X509Certificate2 cert = new(der);
            // The second argument picks the subject (false) or the issuer (true) name.
            string subject = cert.GetNameInfo(X509NameType.SimpleName, false);
            string issuer = cert.GetNameInfo(X509NameType.SimpleName, true);
            // The certificate dates come as local-time DateTime values; they are converted to UTC
            // and wrapped with a zero offset before being passed to Date.
            string validity = $"{Date(new DateTimeOffset(cert.NotBefore.ToUniversalTime(), TimeSpan.Zero))}"
                              + $" – {Date(new DateTimeOffset(cert.NotAfter.ToUniversalTime(), TimeSpan.Zero))}";
            return $"{subject} · {TokenMessages.T(_l10n, "issuerDN")}: {issuer} · {validity}";
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    /// <summary>The organization named in the first readable certificate's issuer, else that
    /// issuer's common name. Null when no certificate gives either.</summary>
    private static string? ForeignIssuer(EidForeignToken foreign)
    {
        // Certificates are tried in order; the first one that gives an organization or a non-blank
        // issuer name decides the result.
        foreach (byte[] der in foreign.Certificates)
        {
            try
            {
                using X509Certificate2 cert = new(der);
                // Walks the issuer's relative distinguished names in the order of its
                // DistinguishedName string and looks only at single-valued ones.
                foreach (X500RelativeDistinguishedName rdn in cert.IssuerName.EnumerateRelativeDistinguishedNames(reversed: true))
                {
                    if (!rdn.HasMultipleElements && rdn.GetSingleElementType().Value == "2.5.4.10")
                    {
                        return rdn.GetSingleElementValue();
                    }
                }
                // Used only when no organization attribute was found in this certificate's issuer.
                string common = cert.GetNameInfo(X509NameType.SimpleName, true);
                if (!string.IsNullOrWhiteSpace(common))
                {
                    return common;
                }
            }
            catch (CryptographicException)
            {
            }
        }
        // Reached when every certificate failed to parse or gave neither name.
        return null;
    }

    /// <summary>Sets the action labels and the reasons an action is unavailable.</summary>
    private void RenderActions(EidTokenEntry? current, EidTokenInfo? token)
    {
        ILocalizationService l = _l10n;
        // Actions are hidden for foreign entries and when nothing is selected.
        ShowActions = current is not null && !current.IsForeign;

        bool formatted = token?.IsInitialized ?? false;
        string formatReason = TokenMessages.T(l, "reasonNotFormatted");
        // The pending issuance is looked up with the current time; it also blocks certificate
        // actions below.
        TokenPendingIssuance? pending = token is null ? null : _records.Pending(token.Serial, _now());
        // Each reason chain returns the first case that applies, so order sets priority: an
        // unformatted token always reports the format reason, even when enrollment is disabled or
        // the PIN is locked.
        string? certReason = !formatted || token is null
            ? formatReason
            : !EnrollmentEnabled ? TokenMessages.T(l, "issueDisabled")
            : pending is not null ? TokenMessages.T(l, "reasonFinishWrite")
            : PinLocked(token) ? TokenMessages.T(l, "reasonPINLocked")
            : null;
        string? testReason = !formatted || token is null
            ? formatReason
            : KeysOf(token.Serial).Count == 0 ? TokenMessages.T(l, "reasonNoKeys")
            : PinLocked(token) ? TokenMessages.T(l, "reasonPINLocked")
            : null;
        string? pinReason = !formatted || token is null
            ? formatReason
            : PukLocked(token) ? TokenMessages.T(l, "pukLockedHelp")
            : null;
        // A locked PIN with a usable PUK switches the PIN action to unblocking; a locked PUK
        // instead disables the PIN action through pinReason.
        bool unblocking = token is not null && PinLocked(token) && !PukLocked(token);

        ShowPendingWrite = pending is not null && formatted;
        FinishWriteLabel = TokenMessages.T(l, "finishWrite");
        PendingWriteText = TokenMessages.T(l, "pendingWrite");

        // The label offers renewal when the token already has a valid pair, otherwise a fresh
        // issue.
        CertActionLabel = TokenMessages.T(
            l, token is not null && ValidPairNotAfter(token.Serial) is not null ? "renewStart" : "issueTitle");
        CertActionReason = certReason ?? string.Empty;
        // Each enabled flag is just the absence of a reason, so label, reason and availability
        // cannot disagree.
        CanCertAction = certReason is null;
        TestActionLabel = TokenMessages.T(l, "actionTest");
        TestActionReason = testReason ?? string.Empty;
        CanTestAction = testReason is null;
        PinActionLabel = TokenMessages.T(l, unblocking ? "unblockTitle" : "changeTitle");
        PinActionReason = pinReason ?? string.Empty;
        CanPinAction = pinReason is null;
        FormatActionLabel = TokenMessages.T(l, "initTitle");
    }

    private void RenderCertificateSheet(EidTokenInfo? token)
    {
        ILocalizationService l = _l10n;
        // Every Show flag below includes this check, so certificate sheet content stays hidden
        // while another sheet is open.
        bool onCertificateSheet = _sheet == TokenSheet.Certificate;
        IssueState state = _issueState;
        // A non-null value means the card holds a currently valid pair; it drives the renewal
        // confirmation, the validity text and the button label.
        DateTimeOffset? pairValidUntil = token is null ? null : ValidPairNotAfter(token.Serial);

        ShowIssued = onCertificateSheet && state.Kind == IssueStateKind.Done;
        if (ShowIssued && state.Issuer is TokenIssuer done)
        {
            IssuedText = IssueText(done, done: true);
            IssuedOrgText = done.Organization?.Name ?? TokenMessages.T(l, "personalIssuer");
        }

        ValidityLabel = TokenMessages.T(l, "validity");
        ShowValidity = ShowIssued && pairValidUntil is not null;
        ValidityText = pairValidUntil is { } validUntil
            ? TokenMessages.F(l, "validUntil", Date(validUntil))
            : string.Empty;
        TestAfterIssueText = TokenMessages.T(l, "testAfterIssue");
        CanTestAfterIssue = token is not null && KeysOf(token.Serial).Count > 0;

        // Supersede and approve panels appear only while the state machine is busy in that step
        // kind.
        ShowSupersede = onCertificateSheet && state.IsBusy && state.Kind == IssueStateKind.Supersede;
        IReadOnlyList<string>? superseded = state.Supersedes;
        SupersedeText = superseded is { Count: > 0 }
            ? TokenMessages.F(l, "supersedeWarning", string.Join(", ", superseded))
            : string.Empty;
        SupersedeContinueLabel = TokenMessages.T(l, "supersedeContinue");

        ShowApprove = onCertificateSheet && state.IsBusy && state.Kind == IssueStateKind.Approve;
        ApproveOnPhoneText = TokenMessages.T(l, "approveOnPhone");
        ApproveIssueText = IssueText(_issuingFor, done: false);
        CodeLabel = TokenMessages.T(l, "codeLabel");
        VerificationCode = state.Code ?? string.Empty;
        CodeMatchHint = TokenMessages.T(l, "codeMatchHint");

        // The issue area applies only when idle or failed on this sheet with a token present; Done
        // shows the issued panel instead.
        bool issuing = onCertificateSheet && !state.IsBusy && state.Kind != IssueStateKind.Done && token is not null;
        // Renewal must be confirmed once before the form shows: with a valid pair, Idle state and
        // no renewal requested yet, the confirm panel replaces the form.
        ShowRenewConfirm = issuing && pairValidUntil is not null && !_renewRequested && state.Kind == IssueStateKind.Idle;
        RenewConfirmMessage = TokenMessages.T(l, "renewConfirmMessage");
        ValidCertStateText = pairValidUntil is { } validTill
            ? TokenMessages.F(l, "validCertState", Date(validTill))
            : string.Empty;
        RenewConfirmLabel = TokenMessages.T(l, "renewConfirm");

        // The disabled message and the form are exclusive: showForm needs enrollment enabled,
        // ShowIssueDisabled needs it disabled.
        ShowIssueDisabled = issuing && !ShowRenewConfirm && !EnrollmentEnabled;
        IssueDisabledText = TokenMessages.T(l, "issueDisabled");
        bool showForm = issuing && !ShowRenewConfirm && EnrollmentEnabled;
        TokenPendingIssuance? pending = token is null ? null : _records.Pending(token.Serial, _now());
        // A failure at the write step with a still-pending record offers a rewrite in place of the
        // full form.
        ShowWriteRetry = showForm && state is { Kind: IssueStateKind.Failed, Step: IssueStep.Write } && pending is not null;
        ShowIssueForm = showForm && !ShowWriteRetry;

        // The ladder: once it has started, or up to the write step after a failure.
        bool failed = state.Kind == IssueStateKind.Failed;
        // The ladder shows while issuing runs, or after a failure on the form or the retry view.
        ShowSteps = (onCertificateSheet && state.IsBusy) || ((ShowWriteRetry || ShowIssueForm) && failed);
        Replace(IssueSteps, ShowSteps ? Steps(state.Step, failed) : []);
        // The counter is the step's numeric value plus one out of five, so a step with value 2
        // reads as step 3.
        StepCounterText = TokenMessages.F(l, "stepCounter", (int)state.Step + 1, 5);

        // The error detail is appended on a new line only when there is one.
        string failTail = state.Error is null ? string.Empty : TokenMessages.Message(l, state.Error);
        WriteFailedText = TokenMessages.T(l, "writeFailed") + (failTail.Length == 0 ? string.Empty : "\n" + failTail);
        PendingOrgText = pending?.Organization?.Name ?? TokenMessages.T(l, "personalIssuer");
        RewriteLabel = TokenMessages.T(l, "rewrite");
        // The rewrite reason needs a token for its PIN range; without one, the previous rewrite
        // values are left as they were.
        if (token is not null)
        {
            (int pinMin, int pinMax) = PinRange(token);
            // A locked PIN is reported before the PIN length; otherwise the entered PIN must be
            // digits within the token's range.
            string? rewriteReason = PinLocked(token) ? TokenMessages.T(l, "reasonPINLocked")
                : ValidDigits(IssuePin, (pinMin, pinMax)) ? null
                : TokenMessages.F(l, "reasonPIN", pinMin, pinMax);
            WriteRetryReason = rewriteReason ?? string.Empty;
            CanRewrite = rewriteReason is null;
        }

        // Shown only on the full form after a failure; the write retry view uses WriteFailedText
        // instead.
        IssueFailedText = failed && ShowIssueForm
            ? TokenMessages.F(l, "failedAtStep", TokenMessages.T(l, StepName(state.Step))) + "\n" + failTail
            : string.Empty;
        // The retry note stands only where the card still kept the freshly made key.
        KeyKeptRetryText = failed && ShowIssueForm
            && state.Step is (IssueStep.Csr or IssueStep.Send or IssueStep.Approve) && !state.Refused
            ? TokenMessages.T(l, "keyKeptRetry")
            : string.Empty;

        // The organization line and picker.
        OrganizationLabel = TokenMessages.T(l, "organization");
        // All scope flags are reset first, so only the case matched below turns any on.
        OrgLoadingText = TokenMessages.T(l, "reasonOrgLoading");
        ScopeLockedHint = TokenMessages.T(l, "scopeLockedHint");
        ShowScopeRefresh = ShowChangeSummary = false;
        ShowScopeLocked = ShowOrgLoading = ShowOrgPicker = false;
        ScopeError = string.Empty;
        if (ShowIssueForm && token is not null)
        {
            TokenIssueScope scope = IssueScope(token);
            switch (scope.Kind)
            {
                case TokenIssueScopeKind.Choose:
                    // While the organization list loads, the loading text replaces the picker and
                    // the change summary stays hidden.
                    ShowOrgLoading = _orgsLoad == Load.Loading;
                    ShowOrgPicker = !ShowOrgLoading && HasOrgOptions;
                    ShowChangeSummary = _orgsLoad != Load.Loading;
                    break;
                case TokenIssueScopeKind.Locked:
                    ShowScopeLocked = true;
                    // A locked scope without an organization is shown as the personal option.
                    ScopeLockedValue = scope.Issuer.Organization?.Name ?? TokenMessages.T(l, "personalOption");
                    ShowChangeSummary = true;
                    break;
                case TokenIssueScopeKind.ListFailed:
                    ScopeError = TokenMessages.T(l, "orgListFailed");
                    ShowScopeRefresh = true;
                    break;
                case TokenIssueScopeKind.OrgNotRepresented:
                    // The other failure cases offer a refresh; this one only names the
                    // organization.
                    ScopeError = TokenMessages.F(l, "orgNotRepresented", scope.Organization.Name);
                    break;
                case TokenIssueScopeKind.Personnel:
                    ScopeError = TokenMessages.T(l, "scopeUnknown");
                    ShowScopeRefresh = true;
                    break;
            }
            // The change summary is rendered whenever the form is visible, whichever scope case
            // applied.
            RenderChangeSummary(token);

            string? block = IssueBlockReason(token);
            IssueReason = block ?? string.Empty;
            // Issuing also needs a resolvable requested issuer; when only that is missing, the
            // button is disabled with no reason text.
            CanIssue = block is null && RequestedIssuer(token) is not null;
            // After a failure the button retries; otherwise it renews if a valid pair exists, or
            // starts a fresh issue.
            IssueButtonLabel = TokenMessages.T(l, failed ? "retry" : pairValidUntil is not null ? "renewStart" : "issueStart");
        }
    }

    /// <summary><b>The ladder rows</b>: finished steps are ticked, the current step shows its
    /// progress text, or a cross when it failed.</summary>
    private List<IssueStepRow> Steps(IssueStep current, bool failed)
    {
        // One row per IssueStep value, in enum order, so the ladder follows the enum's declared
        // order.
        List<IssueStepRow> rows = [];
        foreach (IssueStep step in Enum.GetValues<IssueStep>())
        {
            // Ordering relies on the enum values: steps below the current one count as finished.
            bool finished = step < current;
            bool at = step == current;
            // The current step shows its progress wording unless it failed or is the approval
            // step, which keeps its plain name.
            string label = TokenMessages.T(_l10n, at && !failed && step != IssueStep.Approve ? StepProgress(step) : StepName(step));
            // Finished, pending and failed steps each get a marker; the current step in progress
            // gets none.
            string marker = finished ? "\uE930" : !at ? "\uEA3A" : failed ? "\uEB90" : string.Empty;
            string tone = finished ? "Accent" : !at ? "Idle" : failed ? "Bad" : "Accent";
            // The last two arguments separate "current and running" from "current", so a failed
            // current step is still marked current.
            rows.Add(new IssueStepRow(label, marker, tone, at && !failed, at));
        }
        return rows;
    }

    /// <summary>A ladder step's name key.</summary>
    private static string StepName(IssueStep step)
        => step switch
        {
            IssueStep.Key => "stepNameKey",
            IssueStep.Csr => "stepNameCSR",
            IssueStep.Send => "stepNameSend",
            IssueStep.Approve => "stepNameApprove",
            _ => "stepNameWrite",
        };
}
