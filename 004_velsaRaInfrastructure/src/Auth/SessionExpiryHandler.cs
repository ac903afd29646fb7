using System.Net;
using System.Text.Json;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using Microsoft.Extensions.Logging;

namespace velsaRa.Infrastructure.Auth;

/// <summary>
/// Keeps the desktop honest about the portal session. When portal answers 401 on one of our
/// session routes, the session the cookie jar is holding is gone — drop the in-memory view,
/// expire the auth cookies, and forget the persisted copy before the 401 surfaces. Leaves
/// 401s that are <i>about the client's own certificate</i> (unverified signed PDF) alone:
/// those carry the "pdf_signature_unverified" marker and the session is very much alive.
/// </summary>
public sealed class SessionExpiryHandler : DelegatingHandler
{
    private readonly IWebSessionStore _sessions;
    private readonly ISessionIdentityCache _identity;
    private readonly CookieContainer _cookies;
    private readonly ILogger<SessionExpiryHandler> _logger;

    public SessionExpiryHandler(
        IWebSessionStore sessions,
        ISessionIdentityCache identity,
        CookieContainer cookies,
        ILogger<SessionExpiryHandler> logger)
    {
        _sessions = sessions;
        _identity = identity;
        _cookies = cookies;
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The 401 check only runs after the whole exchange completes, so the request itself is
        // never altered or retried here.
        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

        // All conditions must hold; the body is read last, so responses that are not 401 on a
        // session route with a live session are never buffered. A demo session is local (the portal
        // never issued it), so a 401 does not end it.
        if (response.StatusCode == HttpStatusCode.Unauthorized
            && IsSessionRoute(request.RequestUri?.AbsolutePath)
            && _sessions.Current is not null
            && !DemoMode.IsActive
            && !await IsUnverifiedSignatureAsync(response, cancellationToken).ConfigureAwait(false))
        {
            _logger.LogWarning("Portal answered 401 on a session route; clearing the local session.");
            // Clearing order is identity, then cookies, then the persisted store; the in-memory
            // and cookie steps are synchronous and finish before the only await.
            _identity.Clear();
            PortalCookies.Expire(_cookies);
            // CancellationToken.None so that a caller cancelling after the 401 cannot leave the
            // in-memory view cleared but the persisted copy still present.
            await _sessions.ExpireAsync(CancellationToken.None).ConfigureAwait(false);
        }

        return response;
    }

    /// <summary>
    /// Load the body (so it can be re-read by whoever still needs it) and look for the marker
    /// the server sets on exactly this condition.
    /// </summary>
    private static async Task<bool> IsUnverifiedSignatureAsync(
        HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            // Buffering lets the caller still read the body after this check has consumed it as a
            // string.
            await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // Ordinal substring match on the quoted marker, so it matches a JSON string value or
            // key anywhere in the body, not a bare word.
            return text.Contains("\"pdf_signature_unverified\"", StringComparison.Ordinal);
        }
        catch (Exception ex) when (
            ex is HttpRequestException or InvalidOperationException or OperationCanceledException)
        {
            // An unreadable body counts as "not the signature case", so the session is cleared
            // rather than kept alive on a failed read.
            return false;
        }
    }

    /// <summary>Which routes only exist with a portal session behind them.</summary>
    internal static bool IsSessionRoute(string? path) => path is not null
        && (path.StartsWith("/api/v1/profile/", StringComparison.Ordinal)
            || path.StartsWith("/api/v1/desktop/", StringComparison.Ordinal))
        && !path.StartsWith("/api/v1/desktop/auth/", StringComparison.Ordinal)
        && !string.Equals(path, "/api/v1/desktop/pdf/digest/register", StringComparison.Ordinal);
}
