/*
 * Adds the current web session's token as a Bearer header on each outgoing portal request.
 */
using System.Net.Http.Headers;
using velsaRa.Application.Abstractions;

namespace velsaRa.Infrastructure.Auth;

/// <summary>The portal clients' Bearer: the current session's token, next to the session cookie.</summary>
public sealed class SessionBearerHandler : DelegatingHandler
{
    private readonly IWebSessionStore _sessions;

    public SessionBearerHandler(IWebSessionStore sessions) => _sessions = sessions;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A header set by the caller is left alone, and without a session or with an empty token
        // the request goes out with no Bearer at all.
        if (request.Headers.Authorization is null && _sessions.Current?.Token is { Length: > 0 } token)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return base.SendAsync(request, cancellationToken);
    }
}
