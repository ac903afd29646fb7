/*
 * Computes the localized text and the visibility and enable flags that the UI binds for the token
 * sheets and the change summary. RenderSheet sets the sheet-level flags and title, then calls the
 * certificate, test, PIN and format renderers in that order with the same token. Each renderer
 * recomputes all of its properties from the sheet kind, the operation states, the load state and
 * the typed input, so it can be called again after any change. Each operation state supplies a
 * running flag and an outcome text, which goes to either the ok or the error property. Replace
 * touches a bound collection only when its contents differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Collections.ObjectModel;
using velsaRa.Domain;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// eID PIN / PUK / form / шалгах tab-уудын хувьд.
/// </summary>
public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Maps an issue step to a message key string; any step other than Key, Csr, Send and Approve,
    /// including an undefined value, falls through to "stepWrite".
    /// </summary>
    private static string StepProgress(IssueStep step) => step switch
    {
        IssueStep.Key => "stepKey",
        IssueStep.Csr => "stepCSR",
        IssueStep.Send => "stepSend",
        IssueStep.Approve => "stepApprove",
        _ => "stepWrite",
    };

    /// <summary>
    /// Builds the preview of what issuing replaces: one entry per certificate row that holds a
    /// certificate, with its role, its expiry and its serial.
    /// </summary>
    private void RenderChangeSummary(EidTokenInfo token)
    {
        var l = _l10n;
        WillRevokeLabel = TokenMessages.T(l, "willRevoke");
        WillIssueLabel = TokenMessages.T(l, "willIssue");
        IssueRevokeWarning = TokenMessages.T(l, "issueRevokeWarning");
        var revokeRows = CertRows
            .Where(static r => r.HasCert)
            .Select(r =>
            {
                // The expiry is found by matching the row serial to SerialHex among the token's
                // certificates; with no match the entry shows a dash instead of a date.
                var notAfter = CertificatesOf(token.Serial).FirstOrDefault(c => c.SerialHex == r.Serial)?.NotAfter;
                var valid = notAfter is { } d ? TokenMessages.F(l, "validUntil", Date(d)) : "—";
                // Any role other than "auth" is labelled SIGN, e.g. role "auth" with serial 01AB
                // gives "AUTH · <valid-until text>" followed by "serial 01AB" on a new line.
                return $"{(r.Role == "auth" ? "AUTH" : "SIGN")} · {valid}\nserial {r.Serial}";
            })
            .ToList();
        // The revoke section is hidden when no row holds a certificate.
        ShowWillRevoke = revokeRows.Count > 0;
        // A token with no known issuer is shown as Personal, on both the revoke and the issue
        // side.
        WillRevokeIssuer = IssuerName(IssuerOf(token.Serial) ?? TokenIssuer.Personal);
        WillRevokeLines = string.Join("\n", revokeRows);
        WillIssueIssuer = IssuerName(RequestedIssuer(token) ?? TokenIssuer.Personal);
        // The issue side lists both roles no matter which rows hold certificates now.
        WillIssueLines = TokenMessages.T(l, "roleAuth") + "\n" + TokenMessages.T(l, "roleSign");
    }

    /// <summary>
    /// The open sheet: its flags and title, and a notice in place of the sheet when the token or
    /// blank reader it was opened for has left the snapshot.
    /// </summary>
    private void RenderSheet()
    {
        var token = SheetToken;
        bool open = _sheet != TokenSheet.None;
        // Gone means a sheet is open but neither its token nor its blank reader is left; a closed
        // sheet is never gone.
        bool gone = open && token is null && SheetBlankReader is null;
        IsSheetOpen = open;
        ShowTokenGone = gone;
        TokenGoneText = TokenMessages.T(_l10n, "tokenGone");
        // Each sheet flag is false while gone, so only the gone notice shows.
        IsCertificateSheet = _sheet == TokenSheet.Certificate && !gone;
        IsTestSheet = _sheet == TokenSheet.Test && !gone;
        IsPinSheet = _sheet == TokenSheet.Pin && !gone;
        IsFormatSheet = _sheet == TokenSheet.Format && !gone;
        // The title is the label of the action that opened the sheet.
        SheetTitle = _sheet switch
        {
            TokenSheet.Certificate => CertActionLabel,
            TokenSheet.Test => TestActionLabel,
            TokenSheet.Pin => PinActionLabel,
            TokenSheet.Format => FormatActionLabel,
            _ => string.Empty,
        };
        // All four sub-renderers run even when their sheet is closed, so their properties stay
        // current for whichever sheet opens next.
        RenderCertificateSheet(token);
        RenderTestSheet(token);
        RenderPinSheet(token);
        RenderFormatSheet(token, gone);
    }

    private void RenderTestSheet(EidTokenInfo? token)
    {
        var l = _l10n;
        TestDesc = TokenMessages.T(l, "testDesc");
        PerSignPinText = TokenMessages.T(l, "perSignPIN");
        TestStartLabel = TokenMessages.T(l, "testStart");
        IsTestRunning = _testState.IsRunning;
        // Running the test needs a token and a non-empty PIN, and is disabled while a test runs.
        CanRunTest = token is not null && TestPin.Length > 0 && !_testState.IsRunning;
        // Each outcome text lands in at most one of the ok and error properties; the other is
        // cleared to empty.
        TestResultOk = _testState.Kind == OpState.OutcomeOk ? _testState.Text : string.Empty;
        TestResultError = _testState.Kind == OpState.OutcomeError ? _testState.Text : string.Empty;
    }

    private void RenderPinSheet(EidTokenInfo? token)
    {
        var l = _l10n;
        var show = _sheet == TokenSheet.Pin && token is not null;
        // Precedence: a locked PUK shows only the locked help, otherwise a locked PIN shows the
        // unblock form, otherwise the change form shows.
        ShowPinLocked = show && PukLocked(token);
        PinLockedText = TokenMessages.T(l, "pukLockedHelp");
        ShowUnblockForm = show && !ShowPinLocked && PinLocked(token);
        ShowChangeForm = show && !ShowPinLocked && !ShowUnblockForm;

        UnblockStartLabel = TokenMessages.T(l, "unblockStart");
        IsUnblockRunning = _unblockState.IsRunning;
        // The PUK and the new PIN are both checked against the same range that PinRange gives for
        // this token.
        var unblockRange = PinRange(token);
        CanUnblock = ShowUnblockForm
            && ValidDigits(UnblockPuk, unblockRange)
            && ValidDigits(UnblockPin, unblockRange)
            && UnblockPin == UnblockPinConfirm
            && !_unblockState.IsRunning;
        UnblockResultOk = _unblockState.Kind == OpState.OutcomeOk ? _unblockState.Text : string.Empty;
        UnblockResultError = _unblockState.Kind == OpState.OutcomeError ? _unblockState.Text : string.Empty;

        ChangeDesc = TokenMessages.T(l, "changeDesc");
        OldPinLabel = TokenMessages.T(l, "oldPIN");
        NewPinLabel = TokenMessages.T(l, "newPIN");
        NewPinConfirmLabel = TokenMessages.T(l, "newPINConfirm");
        ChangeStartLabel = TokenMessages.T(l, "changeStart");
        IsChangeRunning = _changeState.IsRunning;
        var changeRange = PinRange(token);
        // The old PIN only has to be non-empty; only the new PIN is checked against the range.
        CanChange = show
            && OldPin.Length > 0
            && ValidDigits(NewPin, changeRange)
            && NewPin == NewPinConfirm
            && !_changeState.IsRunning;
        ChangeResultOk = _changeState.Kind == OpState.OutcomeOk ? _changeState.Text : string.Empty;
        ChangeResultError = _changeState.Kind == OpState.OutcomeError ? _changeState.Text : string.Empty;
    }

    private void RenderFormatSheet(EidTokenInfo? token, bool gone)
    {
        var l = _l10n;
        var show = _sheet == TokenSheet.Format && !gone;
        var range = PinRange(token);
        // A revoke check only counts toward the step once it has been requested and the
        // certificate load has finished.
        var step = TokenFormatStep.Resolve(HasActiveCertificate(token), _formatMode,
            _revokeChecked && _certsLoad == Load.Loaded);

        // A successful init replaces the whole flow with the done notice.
        ShowFormatDone = show && _initState.Kind == OpState.OutcomeOk;
        FormatDoneText = _initState.Kind == OpState.OutcomeOk ? _initState.Text : string.Empty;
        var showFlow = show && !ShowFormatDone;

        // While the init form is shown it replaces the choose, revoke and confirm panels, whatever
        // step Resolve returned.
        ShowChooseType = showFlow && !_showInitForm && step.Kind == TokenFormatStepKind.ChooseType;
        FormatTypeTitle = TokenMessages.T(l, "formatTypeTitle");
        FormatSameType = TokenMessages.T(l, "formatSameType");
        FormatSameTypeDetail = TokenMessages.T(l, "formatSameTypeDetail");
        FormatChangeType = TokenMessages.T(l, "formatChangeType");
        FormatChangeTypeDetail = TokenMessages.T(l, "formatChangeTypeDetail");

        ShowRevokeFirst = showFlow && !_showInitForm && step.Kind == TokenFormatStepKind.RevokeFirst;
        RevokeFirstText = TokenMessages.T(l, "revokeFirst");
        // A failed certificate load takes precedence over the still-active message.
        RevokeCheckError = _revokeChecked && _certsLoad == Load.Failed
            ? TokenMessages.T(l, "revokeCheckFailed")
            : (step.StillActive ? TokenMessages.T(l, "stillActive") : string.Empty);
        RevokeCheckLabel = TokenMessages.T(l, "revokeCheck");
        IsRevokeChecking = _revokeChecked && _certsLoad == Load.Loading;

        ShowInitConfirm = showFlow && !_showInitForm && step.Kind == TokenFormatStepKind.Confirm;
        InitDesc = TokenMessages.T(l, "initDesc");
        InitWarning = TokenMessages.T(l, "initWarning");
        InitStartLabel = TokenMessages.T(l, "initStart");

        ShowInitFormPanel = showFlow && _showInitForm;
        TokenTypeLabel = TokenMessages.T(l, "tokenType");
        // Ижил төрлөөр дахин форматлах үед одоогийн төрлийг түгжиж харуулна.
        var sameType = _formatMode == TokenFormatMode.SameType && token is not null
            ? IssuerOf(token.Serial) : null;
        ShowFormatTypeFixed = sameType is not null;
        // When the fixed issuer has no organization, the personal option label is shown.
        FormatTypeFixedValue = sameType?.Organization?.Name ?? TokenMessages.T(l, "personalOption");
        // The organization picker appears only when the type isn't fixed and organization options
        // exist.
        ShowFormatOrgPicker = !ShowFormatTypeFixed && HasOrgOptions;
        LabelLabel = TokenMessages.T(l, "label");
        RuleLabelValue = RuleLabel(FormatIssuer(token), token?.Serial);
        PinConfirmLabel = TokenMessages.T(l, "pinConfirm");
        PukLabel = TokenMessages.T(l, "puk");
        PukConfirmLabel = TokenMessages.T(l, "pukConfirm");
        PinRuleText = TokenMessages.F(l, "pinRule", range.Min, range.Max);
        // A mismatch is reported only once a confirm field has text, so an empty confirm field
        // gives no early warning.
        MismatchText = (InitPinConfirm.Length > 0 && InitPin != InitPinConfirm)
                        || (InitPukConfirm.Length > 0 && InitPuk != InitPukConfirm)
            ? TokenMessages.T(l, "mismatch")
            : string.Empty;
        InitConfirmLabel = TokenMessages.T(l, "initConfirm");
        IsInitRunning = _initState.IsRunning;
        InitRunningText = _initState.IsRunning ? TokenMessages.T(l, "initializing") : string.Empty;
        // The PIN and the PUK must both fit the token's PIN range and match their confirm fields;
        // the button stays disabled while init runs.
        CanRunInit = ValidDigits(InitPin, range)
                     && InitPin == InitPinConfirm
                     && ValidDigits(InitPuk, range)
                     && InitPuk == InitPukConfirm
                     && !_initState.IsRunning;
        InitError = _initState.Kind == OpState.OutcomeError ? _initState.Text : string.Empty;
    }

    /// <summary>Жагсаалтыг ялгаатай үед л сольно — анхны цөөн, ижил түүчкээр ObservableCollection үргэлж
    /// цэвэрлээд хүчээр дахин зурж, Visible состоянийг хүчээр шинэчилэхээс сэргийлнэ.</summary>
    private static void Replace<T>(System.Collections.ObjectModel.ObservableCollection<T> target, IReadOnlyList<T> items)
    {
        // SequenceEqual compares the items pairwise with their default equality, so equal items in
        // a different order still cause a rebuild.
        if (target.SequenceEqual(items)) return;
        // Otherwise the collection is cleared and refilled in the order of items.
        target.Clear();
        foreach (var i in items) target.Add(i);
    }
}
