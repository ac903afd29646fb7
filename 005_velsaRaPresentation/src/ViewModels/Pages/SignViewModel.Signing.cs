using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

public sealed partial class SignViewModel
{
    /// <summary>Error messages of the token itself, shown beside the PIN box rather than as a failed signing.</summary>
    private static readonly HashSet<string> PinErrors = ["pin_incorrect", "pin_locked", "pin_required", "not_logged_in"];

    #region Phone signing

    /// <summary>
    /// Prepares the PDF for the person's remote signing certificate, sends its digest to the portal,
    /// shows the five digits the phone shows too, waits for the approval, then finishes, saves and
    /// registers the signed PDF.
    /// </summary>
    [RelayCommand]
    private async Task SignSelected()
    {
        if (_pdf is not { } pdf || SelectedChoice is not { Kind: not SignerKind.Token } choice)
            return;
        _lastWasPhone = true;
        ClearOutcome();
        if (IsClaimedRoleMissing)
        {
            Fail(ClaimedRoleMissingText, canRetry: false);
            return;
        }

        var org = choice.Kind == SignerKind.Organization ? choice : null;
        var ct = NewCancellation();
        Phase = SignPhase.Uploading;
        try
        {
            if (SigningCertificate() is not { } cert)
            {
                FailWith(ApiError.NotFound(PdfSigning.NoSigningCert));
                return;
            }

            var options = new PadesPrepareOptions(cert, PdfSigning.PageFileName(FileName), SubjectName(cert),
                Reason: org is null ? null : PdfSigning.OnBehalfReason(org.OrgName),
                ClaimedRole: org?.ClaimedRole,
                Lang: Lang,
                VerifyPagePosition: VerifyPageFirst ? "first" : null);
            var chosen = Placement.Chosen;
            var prepared = await Task.Run(() => PdfStamp.Prepare(_pades, pdf, options, chosen), ct);
            if (prepared.IsFailure)
            {
                FailWith(prepared.Error);
                return;
            }

            var started = await _digest.StartAsync(prepared.Value.Dtbs, FileName, org?.OrgEtsi, ct);
            if (started.IsFailure)
            {
                FailWith(started.Error);
                return;
            }

            var code = DigestVerificationCode.FromDtbs(prepared.Value.Dtbs);
            (Digit1, Digit2, Digit3, Digit4, Digit5) = (code[..1], code[1..2], code[2..3], code[3..4], code[4..5]);
            OnBehalfName = org?.OrgName ?? string.Empty;
            WaitingStatus = T("Sign_Waiting_Status");
            Phase = SignPhase.Waiting;

            DigestSignStatus status;
            while (true)
            {
                var polled = await _digest.PollAsync(started.Value.SessionId, ct);
                if (polled.IsFailure)
                {
                    FailWith(polled.Error);
                    return;
                }
                if (polled.Value.IsTerminal)
                {
                    status = polled.Value;
                    break;
                }
                await Task.Delay(PollInterval, ct);
            }

            // Refused, expired and failed requests carry the portal's end result (USER_REFUSED, TIMEOUT, ...).
            if (status.State != DigestSignState.Complete || status.Signature is null)
            {
                FailWith(ApiError.Forbidden(status.EndResult));
                return;
            }
            // The signature must come from the certificate the PDF was prepared for.
            if (status.SignerCert is { } signer && !signer.AsSpan().SequenceEqual(cert))
            {
                FailWith(ApiError.BadRequest(PdfSigning.SignerCertChanged));
                return;
            }

            Phase = SignPhase.Completing;
            var completed = await _pades.CompleteAsync(prepared.Value.State, status.Signature, ct);
            if (completed.IsFailure)
            {
                FailWith(completed.Error);
                return;
            }
            await FinishAsync(completed.Value with { Placement = completed.Value.Placement ?? prepared.Value.Placement },
                started.Value.SessionId, org);
        }
        catch (OperationCanceledException)
        {
            Phase = SignPhase.Idle;
        }
    }

    /// <summary>The person's valid remote signing certificate (not one on a token), as DER.</summary>
    private byte[]? SigningCertificate()
    {
        var b64 = _certificates.FirstOrDefault(c => c.Type == "SIGN" && c.IsValid && !c.IsRevoked && !c.IsToken
            && c.CertValueB64.Length > 0)?.CertValueB64;
        try
        {
            return b64 is null ? null : Convert.FromBase64String(b64);
        }
        catch (FormatException)
        {
            return null;
        }
    }

    #endregion

    #region Token signing

    /// <summary>
    /// Opens the token with the PIN typed for this one signature, signs the PDF on it (on behalf of
    /// the token's organization with its claimed role), then saves and registers it.
    /// </summary>
    [RelayCommand]
    private async Task SignWithToken()
    {
        if (_pdf is not { } pdf || SelectedChoice is not { Kind: SignerKind.Token } choice || _token is not { } token)
            return;
        _lastWasPhone = false;
        ClearOutcome();
        // Refused before the token is opened, so no PIN try is spent on a signature that cannot be made.
        if (IsClaimedRoleMissing)
        {
            TokenError = ClaimedRoleMissingText;
            return;
        }

        // The PIN serves this signature only; the page clears its box when it is emptied here.
        var pin = TokenPin;
        TokenPin = string.Empty;
        if (pin.Length == 0)
        {
            TokenError = T(TokenMessages.RegistryErrorKey(ApiError.Unauthorized("pin_required")));
            return;
        }

        var ct = NewCancellation();
        IsTokenSigning = true;
        try
        {
            var opened = await _tokens.OpenAsync(token.Provider.Id, token.Info.Id, pin, ct);
            if (opened.IsFailure)
            {
                TokenError = T(TokenMessages.RegistryErrorKey(opened.Error));
                return;
            }

            var org = choice.IsOrgToken ? choice : null;
            Result<PadesCompleted> signed;
            await using (opened.Value)
            {
                signed = await _tokenSigner.SignAsync(opened.Value, new TokenPdfSignRequest(pdf, FileName,
                    org?.OrgName, org?.ClaimedRole, Lang, Placement.Chosen, VerifyPageFirst), ct);
            }
            if (signed.IsFailure)
            {
                if (PinErrors.Contains(signed.Error.Message))
                    TokenError = T(TokenMessages.RegistryErrorKey(signed.Error));
                else
                    FailWith(signed.Error);
                return;
            }
            await FinishAsync(signed.Value, null, org);
        }
        catch (OperationCanceledException)
        {
            Phase = SignPhase.Idle;
        }
        finally
        {
            IsTokenSigning = false;
        }
    }

    #endregion

    #region Finishing and registrations

    /// <summary>Saves the signed PDF, registers it outside demo mode (kept for a retry when the portal does not take it) and records the signing.</summary>
    private async Task FinishAsync(PadesCompleted completed, Guid? sessionId, SignerChoice? org)
    {
        SavedPath = _store.Save(completed.Pdf, FileName);
        SavedFileName = Path.GetFileName(SavedPath);
        CompletedHint = F("Sign_Completed_Hint", Path.GetDirectoryName(SavedPath) ?? string.Empty);
        SignedOnBehalfText = org is null ? string.Empty : F("Sign_Completed_OnBehalf", org.OrgName);
        DemoNotice = DemoMode.IsActive ? T("Sign_DemoNotice") : string.Empty;
        if (completed.Placement is not { } placed)
            StampWarning = T("Sign_Stamp_None");
        else if (placed.Status == PadesPlacementStatus.PlacementOverlapsVisibleContent)
            StampWarning = F("Sign_Stamp_Overlap", placed.Page);
        else
            StampInfo = F("Sign_Stamp_Page", placed.Page);

        var registration = PdfSignatureRegistration.From(completed, sessionId, FileName, org?.OrgEtsi);
        // Registration is not cancelled with the signing: the file is already signed and saved.
        // Nothing of a demo session goes to the portal.
        var registered = DemoMode.IsActive ? Result.Success() : await _digest.RegisterAsync(registration);
        if (registered.IsFailure)
        {
            _pending.Add(registration);
            RegisterWarning = registered.Error.Code == ApiErrorCode.Unauthorized
                ? T("Sign_Register_Login") : T("Sign_Register_Warning");
            OnPropertyChanged(nameof(PendingRegistrationsText));
        }

        _activity.Record("PDF_SIGN", "OK", FileName);
        Phase = SignPhase.Completed;
    }

    /// <summary>Registers every signature the portal has not taken yet; what it still refuses stays kept.</summary>
    [RelayCommand]
    private async Task RetryRegistrations()
    {
        IsRetryingRegistrations = true;
        RegisterRetryNote = RegisterRefusalNote = string.Empty;
        int done = 0;
        ApiError? refused = null;
        try
        {
            foreach (var registration in _pending.All)
            {
                var result = await _digest.RegisterAsync(registration);
                if (result.IsSuccess)
                {
                    _pending.Remove(registration);
                    done++;
                }
                else
                {
                    refused ??= result.Error;
                }
            }
        }
        finally
        {
            IsRetryingRegistrations = false;
        }

        RegisterRetryNote = done > 0 ? F("Sign_Register_Done", done) : string.Empty;
        RegisterRefusalNote = refused is null ? string.Empty
            : refused.Code == ApiErrorCode.Unauthorized ? T("Sign_Register_Login") : F("Sign_Register_Refused", ErrorText(refused));
        OnPropertyChanged(nameof(PendingRegistrationsText));
    }

    #endregion

    #region Errors

    private void Fail(string message, bool canRetry)
    {
        ErrorMessage = message;
        CanRetry = canRetry;
        Phase = SignPhase.Error;
    }

    /// <summary>Shows a failed step; a cancelled one goes back to the form. An outdated client gets the download link.</summary>
    private void FailWith(ApiError error)
    {
        if (error.Code == ApiErrorCode.Cancelled)
        {
            Phase = SignPhase.Idle;
            return;
        }
        ShowDownloadLink = error.Message == PdfSigning.ClientOutdated;
        Fail(ErrorText(error), canRetry: !ShowDownloadLink);
    }

    private string ErrorText(ApiError error) => error.Message switch
    {
        PdfSigning.ClientOutdated => T("Sign_Error_ClientOutdated"),
        PdfSigning.ClaimedRoleUnavailable => ClaimedRoleMissingText,
        PdfSigning.NoSigningCert => T("Sign_Error_NoSigningCert"),
        PdfSigning.SignerCertChanged => T("Tk_errCertChanged"),
        _ when error.Code == ApiErrorCode.Transport => T("Sign_Error_Network"),
        _ when error.Code == ApiErrorCode.Timeout => T("Sign_Error_Timeout"),
        _ => TokenMessages.CodeMessage(_l10n, error.Message) ?? T("Sign_Error_Generic") + " (" + error.Message + ")",
    };

    private CancellationToken NewCancellation()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        return _cts.Token;
    }

    private static string SubjectName(byte[] der)
    {
        try
        {
            using var cert = X509CertificateLoader.LoadCertificate(der);
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }
        catch (CryptographicException)
        {
            return string.Empty;
        }
    }

    #endregion
}
