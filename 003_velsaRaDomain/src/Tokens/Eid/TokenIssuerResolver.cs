using System;
using System.Collections.Generic;
using System.Linq;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>One CA-cache row reduced to what resolution needs: serial key and pinned issuer.</summary>
public sealed record TokenCaRow(string SerialHex, TokenOrganization? Organization);

/// <summary>
/// Issuer resolution from the CA cache. A certificate whose CA the cache does not cover keeps
/// the local record's issuer.
/// </summary>
public static class TokenIssuerResolver
{
    /// <summary>
    /// `localRecord` is the issuer already recorded locally.
    /// `caRows` is the CA-cache download. The first row whose serial is among
    /// `certificateSerials` decides the issuer: personal when it has no organization.
    /// A row without a serial matches nothing.
    /// </summary>
    public static TokenIssuer? Resolve(
        IReadOnlySet<string> certificateSerials,
        IEnumerable<TokenCaRow> caRows,
        TokenIssuer? localRecord)
    {
        // Null inputs throw rather than falling back to the local record.
        ArgumentNullException.ThrowIfNull(certificateSerials);
        ArgumentNullException.ThrowIfNull(caRows);
        // Row order decides when several rows match; the first one wins.
        var match = caRows.FirstOrDefault(r => r.SerialHex is { } s && certificateSerials.Contains(s));
        // A cache match always overrides the local record, even when the local record names an
        // organization and the row does not.
        if (match is not null)
            return match.Organization is null ? TokenIssuer.Personal : TokenIssuer.For(match.Organization);
        return localRecord;
    }
}
