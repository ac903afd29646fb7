/*
 * Collects the distinct CRL distribution points named by the given certificates and returns the
 * union of revoked serial numbers from their verified lists. It returns null when no list could be
 * used. One semaphore runs a single call at a time and guards the shared per-URL cache. Entries
 * younger than fifteen minutes are reused; missing or older ones are fetched again with a
 * ten-second limit.
 */
namespace velsaRa.Infrastructure.Tokens;

using System.Collections;

using Application.Abstractions;

using Microsoft.Extensions.Logging;

using velsaRa.Domain.Tokens.Eid;

/// <summary>Revocation check for the token's certificates: the CRLs are fetched from the certificates' distribution points, verified by TokenRevocation and cached for a while.</summary>
public sealed class TokenCrlCache : ITokenRevocationService
{
    private static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(15);

    private readonly HttpClient _http;
    private readonly ILogger<TokenCrlCache> _logger;
    private readonly Func<DateTimeOffset> _now;
    /// <summary>
    /// Keyed by distribution point; FetchedAt comes from _now, so an injected clock controls
    /// expiry.
    /// </summary>
    private readonly Dictionary<Uri, (IReadOnlySet<string> Serials, DateTimeOffset FetchedAt)> _cache = [];
    private readonly SemaphoreSlim _gate = new(1, 1);

    public TokenCrlCache(HttpClient http, ILogger<TokenCrlCache> logger, Func<DateTimeOffset>? now = null)
    {
        this._http = http;
        this._logger = logger;
        this._now = now ?? (() => DateTimeOffset.UtcNow);
    }

    public async Task<IReadOnlySet<string>?> RevokedSerialsAsync(IEnumerable<byte[]> certificates, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(certificates);

        var points = certificates
            .Select(TokenRevocation.DistributionPoint)
            .Where(u => u is not null)
            .Distinct()
            .ToList();
        // Null rather than an empty set: no certificate names a distribution point, so nothing was
        // checked.
        if (points.Count is 0) return null;

        // The gate is held across the network fetches too, because the Dictionary cache is not
        // thread-safe.
        await this._gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var all = new HashSet<string>(StringComparer.Ordinal);
            var any = false;
            foreach (var url in points)
            {
                // A list fetched 14 minutes ago is reused; at 15 minutes or more it is fetched
                // again.
                if (this._cache.TryGetValue(url!, out var hit) && this._now() - hit.FetchedAt < MaxAge)
                {
                    all.UnionWith(hit.Serials);
                    any = true;
                    continue;
                }

                var fetched = await this.FetchAsync(url!, ct).ConfigureAwait(false);
                // A failed or unverified fetch is skipped and its stale entry is not used, but
                // other points still contribute.
                if (fetched is null) continue;
                this._cache[url!] = (fetched, this._now());
                all.UnionWith(fetched);
                any = true;
            }

            // The any flag separates "checked, nothing revoked", which is an empty set, from "no
            // list available", which is null.
            return any ? all : null;
        }
        finally { this._gate.Release(); }
    }

    private async Task<IReadOnlySet<string>?> FetchAsync(Uri url, CancellationToken ct)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.ParseAdd("application/pkix-crl");
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Caps each fetch at ten seconds on top of the caller's token.
            cts.CancelAfter(TimeSpan.FromSeconds(10));
            using var response = await this._http.SendAsync(request, cts.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                this._logger.LogInformation("CRL {Url} answered {Status}", url, (int)response.StatusCode);
                return null;
            }

            var der = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
            // VerifiedRevokedSerials returns null when the list does not verify.
            var serials = TokenRevocation.VerifiedRevokedSerials(der, this._now());
            if (serials is null) this._logger.LogWarning("CRL {Url} did not verify (signature / issuer / nextUpdate)", url);
            return serials;
        }
        // The caller's own cancellation propagates; only the time limit counts as unreachable.
        catch (Exception ex) when (ex is HttpRequestException || (ex is OperationCanceledException && !ct.IsCancellationRequested))
        {
            this._logger.LogInformation(ex, "CRL {Url} not reachable", url);
            return null;
        }
    }
}
