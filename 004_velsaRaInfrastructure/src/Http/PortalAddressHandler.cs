using velsaRa.Application.Abstractions;

namespace velsaRa.Infrastructure.Http;

/// <summary>
/// Moves every outgoing request to the overriding portal origin (scheme, host and port). The path and the query
/// stay the same. If the request has an Origin header, it is rewritten to match the new origin. Requests pass
/// through unchanged when there is no override.
/// </summary>
public sealed class PortalAddressHandler : DelegatingHandler
{
    private readonly IPortalAddressOverride _override;

    public PortalAddressHandler(IPortalAddressOverride addressOverride)
    {
        _override = addressOverride;
    }

    /// <inheritdoc />
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        var target = _override.Current;
        var uri = request.RequestUri;
        // Requests already on the target origin, and relative URIs, go through untouched.
        if (target is not null && uri is not null && uri.IsAbsoluteUri
            && (uri.Scheme != target.Scheme
                || !string.Equals(uri.Host, target.Host, StringComparison.OrdinalIgnoreCase)
                || uri.Port != target.Port))
        {
            // UriBuilder keeps path, query and fragment; only scheme, host and port are replaced.
            request.RequestUri = Rebase(uri, target);
            // The Origin header is only rewritten when present, so one is never added.
            if (request.Headers.Contains("Origin"))
            {
                request.Headers.Remove("Origin");
                // GetLeftPart with Authority gives scheme, host and any non-default port, the form
                // an Origin header takes.
                request.Headers.Add("Origin", target.GetLeftPart(UriPartial.Authority));
            }
        }
        return base.SendAsync(request, cancellationToken);
    }

    public static Uri Rebase(Uri uri, Uri target) => new UriBuilder(uri)
    {
        Scheme = target.Scheme,
        Host = target.Host,
        Port = target.Port,
    }.Uri;
}

/// <summary>Default: there is no override, so nothing changes.</summary>
public sealed class NoPortalAddressOverride : IPortalAddressOverride
{
    public Uri? Current => null;
}
