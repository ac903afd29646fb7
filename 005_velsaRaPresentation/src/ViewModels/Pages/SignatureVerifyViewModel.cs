using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.SignatureVerify;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// Check a signed PDF: one verify call, then a verdict and signature cards. No logging, no temp files —
/// the model subscribes to nothing that names a file.
/// </summary>
public partial class SignatureVerifyViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _l10n;
    private readonly IPdfSignatureVerifier _verifier;
    private readonly EventHandler<CultureInfo> _onCultureChanged;

    private CancellationTokenSource? _cts;
    private string _fileName = string.Empty;
    private PdfVerifyReport? _report;
    private VerifyError? _error;

    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string _subtitle = string.Empty;
    [ObservableProperty] private string _privacyNote = string.Empty;
    [ObservableProperty] private string _dropTitle = string.Empty;
    [ObservableProperty] private string _dropHint = string.Empty;
    [ObservableProperty] private string _pickButton = string.Empty;
    [ObservableProperty] private string _checkingText = string.Empty;
    [ObservableProperty] private string _registryLinkText = string.Empty;
    [ObservableProperty] private string _registryNote = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsChecking), nameof(IsFailed), nameof(IsDone), nameof(CanPick))]
    private SignatureVerifyPhase _phase;

    [ObservableProperty] private string _fileLabel = string.Empty;
    [ObservableProperty] private string _errorText = string.Empty;
    [ObservableProperty] private string _verdictTitle = string.Empty;
    [ObservableProperty] private string _verdictLabel = string.Empty;
    [ObservableProperty] private string _verdictVariant = string.Empty;
    [ObservableProperty] private string _countText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRegistryLink))]
    private string _registryUrl = string.Empty;

    /// <summary>The signature cards, in the report's order.</summary>
    public ObservableCollection<SignatureVerifyItem> Signatures { get; } = new();

    public SignatureVerifyViewModel(ILocalizationService l10n, IPdfSignatureVerifier verifier)
    {
        _l10n = l10n;
        _verifier = verifier;

        RefreshLabels();

        // A culture switch rebuilds every label and card from the stored _report/_error without a
        // new check. The delegate is kept in a field so Dispose can unsubscribe this same
        // instance.
        _onCultureChanged = (_, _) => { RefreshLabels(); Render(); };
        _l10n.CultureChanged += _onCultureChanged;
    }

    public void Dispose()
    {
        _l10n.CultureChanged -= _onCultureChanged;
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
        GC.SuppressFinalize(this);
    }

    /// <summary>The labels that only depend on the culture and the phase.</summary>
    private void RefreshLabels()
    {
        Title = _l10n.GetString("Nav_SignatureVerify");
        Subtitle = _l10n.GetString("SigVerify_Subtitle");
        PrivacyNote = _l10n.GetString("SigVerify_Privacy");
        DropTitle = _l10n.GetString("SigVerify_Drop_Title");
        DropHint = _l10n.GetString("SigVerify_Drop_Hint");
        CheckingText = _l10n.GetString("SigVerify_Checking");
        RegistryLinkText = _l10n.GetString("SigVerify_Registry_Link");
        RegistryNote = _l10n.GetString("SigVerify_Registry_Note");
        // This runs in the constructor while Phase still has its default value; Render repeats the
        // same choice whenever the phase changes.
        PickButton = _l10n.GetString(Phase is SignatureVerifyPhase.Done or SignatureVerifyPhase.Failed
            ? "SigVerify_PickAnother" : "SigVerify_Pick");
    }

    public bool IsChecking => Phase == SignatureVerifyPhase.Checking;
    public bool IsFailed => Phase == SignatureVerifyPhase.Failed;
    public bool IsDone => Phase == SignatureVerifyPhase.Done;
    public bool CanPick => Phase != SignatureVerifyPhase.Checking;
    public bool HasRegistryLink => RegistryUrl.Length > 0;

    /// <summary>The report of the last successful check; null while checking and after a failure.</summary>
    public PdfVerifyReport? Report => _report;

    /// <summary>The reason of the last reject; null while checking or done.</summary>
    public VerifyError? Error => _error;

    /// <summary>
    /// Runs the check on a PDF the picker already handed back. <paramref name="readAll"/> is where the bytes come from,
    /// so this class never sees a path. A pick while a check is running is ignored.
    /// </summary>
    public async Task CheckAsync(
        string fileName,
        long size,
        byte[] head,
        Func<CancellationToken, Task<byte[]>> readAll)
    {
        // A pick during a running check returns here untouched, so the running check keeps its
        // token and its result still lands.
        if (IsChecking)
            return;

        // Since a running check returned above, any old source here belongs to a finished check,
        // and cancelling it changes nothing.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        // A null file name becomes empty, which leaves FileLabel blank instead of formatting a
        // null.
        _fileName = fileName ?? string.Empty;
        // Clear the old result before the phase change, so the Render below shows neither stale
        // cards nor a stale error.
        _report = null;
        _error = null;
        // The phase is set before Render so the pick button and the IsChecking/CanPick bindings
        // already read as checking.
        Phase = SignatureVerifyPhase.Checking;
        Render();

        // Cheap checks first: name, size and magic bytes are decided before the whole file is read.
        var reject = SignatureVerifyRules.Precheck(_fileName, size, head);
        if (reject is not null)
        {
            Fail(reject.Value);
            return;
        }

        byte[] pdf;
        try
        {
            pdf = await readAll(ct);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Fail(VerifyError.Unreadable);
            return;
        }

        // Dispose may have run during the await, so re-check before touching state.
        if (ct.IsCancellationRequested)
            return;
        if (pdf.Length != size)
        {
            // The file changed between the size check and the read — never verify bytes we did not size-check.
            Fail(VerifyError.Unreadable);
            return;
        }

        // Demo builds verify offline. Host-owned options, never PDF input.
        var options = DemoMode.IsActive ? "{\"offline\":true}" : "{}";

        PdfVerifyOutcome outcome;
        try
        {
            outcome = await _verifier.VerifyAsync(pdf, options, ct);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // Same check after the verify call: a cancelled run must not overwrite the page.
        if (ct.IsCancellationRequested)
            return;

        if (outcome.Report is { } report)
        {
            _report = report;
            var ids = SignatureVerifyRules.RegistryDocIds(pdf);
            // Only the first registry id becomes the link; a null or empty list leaves RegistryUrl
            // empty, so HasRegistryLink is false.
            RegistryUrl = ids != null && ids.Count > 0 ? "https://ca.velsara.mn/verify/" + ids[0] : string.Empty;
            Phase = SignatureVerifyPhase.Done;
            Render();
        }
        else
        {
            // An outcome with neither a report nor an error still ends as Failed, shown as
            // Unknown.
            Fail(outcome.Error ?? VerifyError.Unknown);
        }
    }

    /// <summary>A pick the page itself rejected (empty, too big, wrong extension) — the same end state as a wrong magic number.</summary>
    public void RejectFile(string fileName, VerifyError error)
    {
        _fileName = fileName ?? string.Empty;
        Fail(error);
    }

    private void Fail(VerifyError error)
    {
        _report = null; // drop the last report's objects; on-screen bindings are settled by Render() below
        _error = error;
        RegistryUrl = string.Empty;
        Phase = SignatureVerifyPhase.Failed;
        Render();
    }

    private string Format(string key, object arg)
        => string.Format(CultureInfo.CurrentCulture, _l10n.GetString(key), arg);

    /// <summary>Re-reads <c>_report</c>/<c>_error</c> into bindings: an in-memory projection, never a new check.</summary>
    private void Render()
    {
        PickButton = _l10n.GetString(Phase is SignatureVerifyPhase.Done or SignatureVerifyPhase.Failed
            ? "SigVerify_PickAnother" : "SigVerify_Pick");
        FileLabel = _fileName.Length > 0 ? Format("SigVerify_File_Format", _fileName) : string.Empty;
        ErrorText = _error is { } e ? _l10n.GetString(VerifyErrors.MessageKey(e)) : string.Empty;

        // Cleared before the early return, so a failed or checking state never keeps the previous
        // cards.
        Signatures.Clear();
        if (_report is not { } report)
        {
            VerdictTitle = VerdictLabel = VerdictVariant = CountText = string.Empty;
            return;
        }

        VerdictTitle = _l10n.GetString(report.Verdict switch
        {
            VerifyVerdict.Valid => "SigVerify_Verdict_Valid",
            VerifyVerdict.Invalid => "SigVerify_Verdict_Invalid",
            _ => "SigVerify_Verdict_Indeterminate",
        });
        VerdictLabel = IndicationLabel(report.Verdict);
        VerdictVariant = Variant(report.Verdict);
        CountText = Format("SigVerify_Count_Format", report.Signatures.Count);

        // Cards are numbered from 1 in the report's order, e.g. the third signature is "3".
        // Invariant culture keeps the digits the same in every language.
        for (int i = 0; i < report.Signatures.Count; i++)
            Signatures.Add(Item(i + 1, report.Signatures[i]));
    }

    private string IndicationLabel(VerifyVerdict v) => _l10n.GetString(v switch
    {
        VerifyVerdict.Valid => "SigVerify_Ind_Valid",
        VerifyVerdict.Invalid => "SigVerify_Ind_Invalid",
        _ => "SigVerify_Ind_Indeterminate",
    });

    private static string Variant(VerifyVerdict v) => v switch
    {
        VerifyVerdict.Valid => "OK",
        VerifyVerdict.Invalid => "Bad",
        _ => "Warn",
    };

    /// <summary>null for null, empty or whitespace — so the caller's fallback chain and every visibility binding agree.</summary>
    private static string? NonEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private SignatureVerifyItem Item(int number, PdfVerifySignature s)
    {
        // Who: the name from the report, else from the certificate, else a generic label — never print a blank name.
        var who = NonEmpty(s.SignerName) ?? NonEmpty(s.Certificate?.CommonName) ?? _l10n.GetString("SigVerify_UnknownSigner");
        var signingTime = SignatureVerifyRules.FormatTime(s.SigningTime);
        var claimedTime = SignatureVerifyRules.FormatTime(s.ClaimedTime);
        // The verified signing time wins, then the time the document claims, then a generic label,
        // so "when" is never blank.
        var when = signingTime.Length > 0 ? signingTime : claimedTime.Length > 0 ? claimedTime : _l10n.GetString("SigVerify_NoTime");

        var rows = new List<SignatureVerifyRow>();

        // Only what the document claims.
        if (s.ClaimedRoles is { Count: > 0 })
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Role"), string.Join("; ", s.ClaimedRoles)));
        if (NonEmpty(s.Reason) is { } reason)
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Reason"), reason));
        // At most one time row is shown. A verified time hides the claimed one.
        if (signingTime.Length > 0)
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_SigningTime"), signingTime));
        else if (claimedTime.Length > 0) // unverifiable date: labelled as such, and gets no badge
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_ClaimedTime"), claimedTime));

        var cert = s.CertificateStatus;
        // The certificate and document rows are always present, even when every optional row above
        // is skipped.
        rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Certificate"), CertText(cert), CertVariant(cert)));

        var doc = s.DocumentStatus;
        rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Document"), DocText(s, doc), DocVariant(doc)));

        if (s.Chain.Count > 0)
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Chain"),
                string.Join(" → ", s.Chain) + (s.ChainTrusted ? string.Empty : " (" + _l10n.GetString("SigVerify_Untrusted") + ")")));

        if (s.Timestamp is { } ts)
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Tsa"),
                (NonEmpty(ts.Tsa) ?? "—") + (ts.Trusted ? string.Empty : " — " + _l10n.GetString("SigVerify_Untrusted"))));

        if (NonEmpty(s.SignatureLevel) is { } level)
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Level"), level));
        if (NonEmpty(s.Certificate?.Issuer) is { } issuer)
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Issuer"), issuer));
        if (NonEmpty(s.Certificate?.Serial) is { } serial)
            rows.Add(new SignatureVerifyRow(_l10n.GetString("SigVerify_Field_Serial"), serial, "", true));

        var problems = s.Problems.Select(ProblemText).ToList();

        return new SignatureVerifyItem(
            number.ToString(CultureInfo.InvariantCulture), who, when,
            IndicationLabel(s.Verdict), Variant(s.Verdict),
            rows, _l10n.GetString("SigVerify_Field_Problems"), problems);
    }

    private string CertText(VerifyCertStatus c) => _l10n.GetString(c switch
    {
        VerifyCertStatus.Good => "SigVerify_Cert_Good",
        VerifyCertStatus.Revoked => "SigVerify_Cert_Revoked",
        VerifyCertStatus.RevokedAfterSigning => "SigVerify_Cert_RevokedAfter",
        VerifyCertStatus.Expired => "SigVerify_Cert_Expired",
        VerifyCertStatus.NotYetValid => "SigVerify_Cert_NotYetValid",
        VerifyCertStatus.Untrusted => "SigVerify_Cert_Untrusted",
        _ => "SigVerify_Cert_Unknown",
    });

    private static string CertVariant(VerifyCertStatus c) => c switch
    {
        VerifyCertStatus.Good or VerifyCertStatus.RevokedAfterSigning => "OK",
        VerifyCertStatus.Unknown => "Warn",
        _ => "Bad",
    };

    private string DocText(PdfVerifySignature s, VerifyDocStatus d)
    {
        // Document integrity is only one axis; never let a later incremental update imply this signed version changed.
        var text = d.State switch
        {
            VerifyDocState.Intact when d.LaterSignatures > 0 => Format("SigVerify_Doc_IntactLater_Format", d.LaterSignatures),
            VerifyDocState.Intact => _l10n.GetString("SigVerify_Doc_Intact"),
            VerifyDocState.Modified => _l10n.GetString("SigVerify_Doc_Modified"),
            _ => _l10n.GetString("SigVerify_Doc_Broken"),
        };
        // VisibleLaterSignature is nullable; only true adds the note, and both null and false add
        // nothing.
        if (s.VisibleLaterSignature == true)
            text += ". " + _l10n.GetString("SigVerify_Doc_VisibleLater");
        return text;
    }

    private static string DocVariant(VerifyDocStatus d) => d.State switch
    {
        VerifyDocState.Intact => "OK",
        VerifyDocState.Modified => "Warn",
        _ => "Bad",
    };

    /// <summary>A stable problem code becomes visible text; unknown codes are shown verbatim rather than hidden.</summary>
    private string ProblemText(string code)
    {
        var key = "SigVerify_Problem_" + code;
        var text = _l10n.GetString(key);
        // A missing translation comes back empty or as the key itself. In either case the raw code
        // is shown. For example, code "X" looks up "SigVerify_Problem_X" and shows "X" if that key
        // has no text.
        return string.IsNullOrEmpty(text) || text == key ? code : text;
    }
}
