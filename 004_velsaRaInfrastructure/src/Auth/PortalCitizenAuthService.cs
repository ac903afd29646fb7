/*
 * Carries out the phone-approval sign-in against the portal. StartAsync posts the national ID and
 * returns the session ID and the 5-digit code to show. WaitAsync then calls PollAsync every two
 * seconds until the portal reports the request complete. On approval, PollAsync clears the cached
 * identity and stores the new session; LogoutAsync notifies the portal if a session exists, then
 * clears identity, cookies and the stored session. Every portal call goes through PortalJson, so
 * failures come back as Result errors.
 */
using System.Net;
using System.Text.Json.Serialization;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Auth;
using velsaRa.Domain.Primitives;

namespace velsaRa.Infrastructure.Auth;

/// <summary>
/// Desktop sign-in in the phone-approval pattern: start with the national ID → the portal sends the
/// person's phone a request showing the same 5-digit code → status until approved → the session.
/// </summary>
public sealed class PortalCitizenAuthService : ICitizenAuthService
{
    private const string StartPath = "/api/v1/desktop/auth/start";
    private const string StatusPath = "/api/v1/desktop/auth/status";
    private const string LogoutPath = "/api/v1/desktop/auth/logout";

    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

    private readonly HttpClient _http;
    private readonly WebSessionStore _sessions;
    private readonly ISessionIdentityCache _identity;
    private readonly CookieContainer _cookies;

    public PortalCitizenAuthService(HttpClient http, WebSessionStore sessions, ISessionIdentityCache identity, CookieContainer cookies)
    {
        _http = http;
        _sessions = sessions;
        _identity = identity;
        _cookies = cookies;
    }

    public async Task<Result<SignInChallenge>> StartAsync(string nationalId, CancellationToken ct = default)
    {
        // A blank ID fails here without contacting the portal. Otherwise the ID is trimmed before
        // sending.
        if (string.IsNullOrWhiteSpace(nationalId))
            return Result<SignInChallenge>.Failure(ApiError.BadRequest("national_id_required"));

        var start = await PortalJson.PostAsync<StartResponse>(_http, StartPath,
            new { nationalId = nationalId.Trim(), platform = "windows" }, ct).ConfigureAwait(false);
        if (start.IsFailure) return Result<SignInChallenge>.Failure(start.Error);
        // The reply is accepted only with a session ID and a code of exactly five characters.
        // Anything else is reported as invalid_response.
        if (string.IsNullOrEmpty(start.Value.SessionId) || start.Value.Code is not { Length: 5 } code)
            return Result<SignInChallenge>.Failure(ApiError.Internal("invalid_response"));
        return Result<SignInChallenge>.Success(new SignInChallenge(start.Value.SessionId, code, start.Value.ExpiresAt));
    }

    public async Task<Result<WebSession?>> PollAsync(string sessionId, CancellationToken ct = default)
    {
        var status = await PortalJson.PostAsync<StatusResponse>(_http, StatusPath, new { sessionId }, ct).ConfigureAwait(false);
        if (status.IsFailure) return Result<WebSession?>.Failure(status.Error);

        var s = status.Value;
        // Any state other than COMPLETE, compared case-insensitively, means still pending, so it
        // returns success with no session and the caller polls again. Once the state is complete,
        // a non-OK end result is upper-cased into the error code, so "refused" becomes "REFUSED"
        // and a missing one gives "INVALID_RESPONSE". An OK result without a token fails the same
        // way.
        if (!string.Equals(s.State, "COMPLETE", StringComparison.OrdinalIgnoreCase))
            return Result<WebSession?>.Success(null);
        // Completed without approval: refused on the phone, or the request timed out.
        if (!string.Equals(s.EndResult, "OK", StringComparison.OrdinalIgnoreCase) || s.Session?.Token is not { Length: > 0 })
            return Result<WebSession?>.Failure(ApiError.Gone((s.EndResult ?? "invalid_response").ToUpperInvariant()));

        // A new person may be signing in: nothing cached from the previous session carries over.
        _identity.Clear();
        _sessions.Set(s.Session);
        return Result<WebSession?>.Success(s.Session);
    }

    public async Task<Result<WebSession>> WaitAsync(string sessionId, CancellationToken ct = default)
    {
        while (true)
        {
            // The loop stops on the first failure or session. There is no round limit, so the wait
            // ends only through completion, an error or cancellation.
            var poll = await PollAsync(sessionId, ct).ConfigureAwait(false);
            if (poll.IsFailure) return Result<WebSession>.Failure(poll.Error);
            if (poll.Value is { } session) return Result<WebSession>.Success(session);
            try
            {
                await Task.Delay(PollInterval, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the delay becomes a Cancelled result. Cancellation during a
                // request already comes back from PortalJson as one.
                return Result<WebSession>.Failure(ApiError.Cancelled("Sign-in cancelled."));
            }
        }
    }

    /// <summary>Tells the portal (best effort), then drops the local session whatever it answered.</summary>
    public async Task LogoutAsync(CancellationToken ct = default)
    {
        // The call's result is ignored. PortalJson turns cancellation, timeouts, network errors
        // and bad JSON into results, so the local clean-up below still runs.
        if (_sessions.Current is not null)
            await PortalJson.PostAsync<object>(_http, LogoutPath, new { }, ct).ConfigureAwait(false);
        _identity.Clear();
        PortalCookies.Expire(_cookies);
        // CancellationToken.None keeps a cancelled caller from cutting the local expiry short.
        await _sessions.ExpireAsync(CancellationToken.None).ConfigureAwait(false);
    }

    private sealed record StartResponse(
        [property: JsonPropertyName("sessionId")] string? SessionId,
        [property: JsonPropertyName("code")] string? Code,
        [property: JsonPropertyName("expiresAt")] DateTimeOffset? ExpiresAt);

    private sealed record StatusResponse(
        [property: JsonPropertyName("state")] string? State,
        [property: JsonPropertyName("endResult")] string? EndResult,
        [property: JsonPropertyName("session")] WebSession? Session);
}
