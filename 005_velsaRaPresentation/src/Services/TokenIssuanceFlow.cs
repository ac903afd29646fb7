using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Presentation.Services;

/// <summary>The step issuance is at, for the dialog's status read-out.</summary>
public enum IssueStep { Key, Csr, Send, Approve, Write }

/// <summary>Where issuance stands.</summary>
public enum IssueStateKind
{
    Idle,
    Running,
    /// <summary>The portal knows this token; the serials in <see cref="IssueState.Supersedes"/> would be superseded.</summary>
    Supersede,
    /// <summary>The operator's code is shown while the portal waits for approval.</summary>
    Approve,
    /// <summary>Issuance finished; the state carries the issuer.</summary>
    Done,
    Failed
}

public sealed record IssueState(
    IssueStateKind Kind,
    IssueStep Step = IssueStep.Key,
    /// <summary>The operator's code for <see cref="IssueStateKind.Approve"/>.</summary>
    string? Code = null,
    TokenIssuer? Issuer = null,
    Exception? Error = null,
    /// <summary>The failure is a refusal by the portal, not a network or a PIN.</summary>
    bool Refused = false,
    /// <summary>The serials <see cref="IssueStateKind.Supersede"/> will end.</summary>
    IReadOnlyList<string>? Supersedes = null)
{
    public static readonly IssueState Idle = new(IssueStateKind.Idle);
    public bool IsBusy => Kind is IssueStateKind.Running or IssueStateKind.Supersede or IssueStateKind.Approve;
}

/// <summary>
/// Issuing for the operator's own token, on top of <see cref="IEidTokenService"/> and
/// <see cref="ITokenEnrollmentService"/> — the class adds nothing but the order they run in.
///
/// The certificate requests reach the enrolment portal before anything is written to the token;
/// only the certificates the portal issued are written onto the device.
/// </summary>
public sealed class TokenIssuanceFlow
{
    private readonly IEidTokenService _token;
    private readonly ITokenEnrollmentService _portal;
    private readonly ITokenRecordStore _records;
    private readonly Func<DateTimeOffset> _now;

    public TokenIssuanceFlow(
        IEidTokenService token, ITokenEnrollmentService portal, ITokenRecordStore records,
        Func<DateTimeOffset>? now = null)
    {
        _token = token;
        _portal = portal;
        _records = records;
        _now = now ?? (() => DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Run issuance from the key onward, reporting each step through <paramref name="progress"/>,
    /// and close with the issuer the token carries or a named failure. Cancellation returns to
    /// idle and puts the prepared keys back. If the portal has the device on file, the serials it
    /// would supersede go to <paramref name="confirmSupersede"/> first, and nothing is sent until
    /// the operator agrees; without it (<see langword="null"/>), issuance goes on.
    /// </summary>
    public async Task<IssueState> StartAsync(
        string serial, string pin, TokenIssuer requested, string label, PersonName? profile,
        IReadOnlyList<byte[]> profileCertificates,
        Func<string, string?> orgName, Action<IssueState> progress, CancellationToken ct,
        Func<IReadOnlyList<string>, CancellationToken, Task<bool>>? confirmSupersede = null)
    {
        ArgumentNullException.ThrowIfNull(requested);
        ArgumentNullException.ThrowIfNull(progress);

        EidKeySet? keys = null;
        var step = IssueStep.Key;
        TokenPendingIssuance? pending;
        try
        {
            progress(new IssueState(IssueStateKind.Running, step));
            var plan = await _token.PrepareIssuanceKeysAsync(serial, pin, ct).ConfigureAwait(false);
            keys = plan.Keys;

            step = IssueStep.Csr;
            progress(new IssueState(IssueStateKind.Running, step));
            // A cancel that arrives during key preparation stops here, before any request is
            // built. The prepared keys are then put back.
            ct.ThrowIfCancellationRequested();
            var csrAuth = await _token.CsrAsync(serial, pin, plan.Keys.Auth, ct).ConfigureAwait(false);
            var csrSign = await _token.CsrAsync(serial, pin, plan.Keys.Sign, ct).ConfigureAwait(false);

            step = IssueStep.Send;
            progress(new IssueState(IssueStateKind.Running, step));
            // On the requested organization, not the device's.
            var pair = new TokenCsrPair(csrAuth, csrSign, serial, label, requested.Organization?.Etsi);
            var warned = await _portal.DryRunAsync(pair, ct).ConfigureAwait(false);
            // With no confirmation callback, the warned serials are still passed to the portal and
            // issuance goes on.
            if (warned.Count > 0 && confirmSupersede != null)
            {
                progress(new IssueState(IssueStateKind.Supersede, step, Supersedes: warned));
                // Declining goes through the cancellation path, so the keys are put back and the
                // state returns to idle.
                if (!await confirmSupersede(warned, ct).ConfigureAwait(false)) throw new OperationCanceledException();
                progress(new IssueState(IssueStateKind.Running, step));
            }
            // This is the last point where cancelling still puts the keys back. Once the request
            // is sent, the portal holds a session.
            ct.ThrowIfCancellationRequested();
            var session = await _portal.StartAsync(pair, warned, ct).ConfigureAwait(false);

            // The portal does not decide until its approver does, so the operator's code stands on
            // the screen until it's in — for as long as that takes.
            step = IssueStep.Approve;
            progress(new IssueState(IssueStateKind.Approve, step, Code: session.VerificationCode));
            await _portal.WaitForIssuanceAsync(session.SessionId, ct).ConfigureAwait(false);

            step = IssueStep.Write;
            progress(new IssueState(IssueStateKind.Running, step));
            // Persisted before the write: if anything between here and the token's write goes
            // wrong, the issuance can be resumed instead of starting over.
            pending = new TokenPendingIssuance(
                session.SessionId, serial, _now(), plan.IsStaged, requested.Organization);
            // Saved only after the portal has issued. An earlier failure leaves no pending record,
            // and the keys are put back instead.
            _records.SavePending(pending);

            // From here on the write ignores the caller's token. A half-done write must not be
            // abandoned by a cancel; it can only fail and be resumed.
            return await WriteIssuedAsync(pending, serial, pin, profile, profileCertificates, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception error) when (step == IssueStep.Write)
        {
            return new IssueState(IssueStateKind.Failed, IssueStep.Write, Issuer: requested,
                Error: error is OperationCanceledException ? null : Named(error, requested, orgName));
        }
        catch (OperationCanceledException)
        {
            // Put the prepared keys back, on a best-effort basis.
            if (keys != null)
            {
                try { await _token.CancelIssuanceAsync(serial, pin, keys, CancellationToken.None).ConfigureAwait(false); }
                catch (EidTokenException) { }
            }
            return IssueState.Idle;
        }
        catch (Exception error)
        {
            // Refused is set only for portal refusals, and only after Named has rebuilt the
            // exception, so the check sees the renamed one.
            var named = Named(error, requested, orgName);
            return new IssueState(IssueStateKind.Failed, step, Issuer: requested, Error: named,
                Refused: named is TokenEnrollmentException { IsRefusal: true });
        }
    }

    /// <summary>
    /// Settle a write the portal already signed for — the dialog closed, or the process died,
    /// before the pair went onto the device. An attempt the portal reports as expired is dropped
    /// and its prepared keys are put back.
    /// </summary>
    public async Task<IssueState> ResumeWriteAsync(
        TokenPendingIssuance pending, string serial, string pin,
        PersonName? profile, IReadOnlyList<byte[]> profileCertificates, Func<string, string?> orgName,
        Action<IssueState> progress)
    {
        ArgumentNullException.ThrowIfNull(pending);
        ArgumentNullException.ThrowIfNull(progress);
        progress(new IssueState(IssueStateKind.Running, IssueStep.Write));
        try
        {
            return await WriteIssuedAsync(pending, serial, pin, profile, profileCertificates, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception error) when (error is PortalException expired
            && TokenPendingIssuance.IsExpired(expired.Status, expired.Code))
        {
            // The record is cleared before the keys are put back, so an expired attempt is not
            // offered for resume again even if putting the keys back fails.
            _records.ClearPending(serial);
            // The portal no longer has it; putting the keys back is best-effort.
            try { await _token.CancelIssuanceAsync(serial, pin, pending.Keys, CancellationToken.None).ConfigureAwait(false); }
            catch (EidTokenException) { }
            return new IssueState(IssueStateKind.Failed, IssueStep.Write, Issuer: pending.Issuer,
                Error: new TokenEnrollmentException(TokenEnrollmentFailure.Expired, "result_expired", null, null, null));
        }
        catch (Exception error)
        {
            return new IssueState(IssueStateKind.Failed, IssueStep.Write, Issuer: pending.Issuer,
                Error: Named(error, pending.Issuer, orgName));
        }
    }

    private async Task<IssueState> WriteIssuedAsync(
        TokenPendingIssuance pending, string serial, string pin,
        PersonName? profile, IReadOnlyList<byte[]> profileCertificates, CancellationToken ct)
    {
        var result = await _portal.ResultAsync(pending.SessionId, ct).ConfigureAwait(false);
        var org = result.Organization;
        // The portal's organization takes precedence over the one recorded when the request was
        // sent.
        var issuer = org != null ? TokenIssuer.For(org) : pending.Issuer;
        var labelIssuer = TokenLabel.LabelIssuer(issuer, pending.Organization);
        var label = TokenLabel.For(labelIssuer, profile, [..profileCertificates, result.Auth.Der, result.Sign.Der]);
        await _token.CompleteIssuanceAsync(serial, pin, pending.Keys, result.Auth.Der, result.Sign.Der, label, ct).ConfigureAwait(false);
        // Cleared only after the device write succeeds. Any earlier throw leaves the record in
        // place, so the write can be resumed.
        _records.ClearPending(serial);
        _records.RememberIssuer(issuer, serial);
        return new IssueState(IssueStateKind.Done, IssueStep.Write, Issuer: issuer);
    }

    /// <summary>
    /// A refusal (<see cref="TokenEnrollmentFailure.Refused"/>) is given the name of the
    /// organization it concerns — from the refusal, else from the requested issuer — unless
    /// the issuer is personal. Any other error passes through.
    /// </summary>
    private static Exception Named(Exception error, TokenIssuer requested, Func<string, string?> orgName)
    {
        if (error is not TokenEnrollmentException { Failure: TokenEnrollmentFailure.Refused } refused) return error;
        // The refusal's own personal flag and organization win over the requested issuer's.
        var personal = refused.Personal ?? requested.IsPersonal;
        var etsi = refused.Organization ?? requested.Organization?.Etsi;
        string? name = null;
        if (!personal && etsi != null)
            name = orgName(etsi) ?? (requested.Organization?.Etsi == etsi ? requested.Organization.Name : null) ?? etsi;
        return new TokenEnrollmentException(TokenEnrollmentFailure.Refused, null, refused.Limit, name, personal);
    }
}
