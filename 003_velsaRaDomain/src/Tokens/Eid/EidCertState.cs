using System;
using System.Collections.Generic;
using System.Linq;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// The state of the token's eID certificates, with the earliest expiry when it is known.
/// </summary>
public sealed record EidCertState(
    EidCertStateKind Kind,
    DateTimeOffset? Until = null)
{
    /// <summary>
    /// For each key role, the certificate whose key id the token objects name.
    /// Any revoked certificate gives Revoked. No certificate found gives None. Any certificate
    /// not valid at <paramref name="now"/> gives Expired. A role without a certificate gives None.
    /// Otherwise Valid or Unknown, depending on <paramref name="revocationKnown"/>, until the
    /// earliest expiry.
    /// </summary>
    public static EidCertState Of(
        IReadOnlyList<EidTokenObject> objects,
        IReadOnlyList<EidTokenCertificate> certs,
        bool revocationKnown,
        DateTimeOffset now)
    {
        // One entry per key role, in role order; a role whose key id is absent or unmatched stays
        // null so the later count comparison can spot it.
        var held = EidKeyPolicy.Roles.Select(r =>
        {
            var id = EidKeyPolicy.KeyId(r, objects);
            return id is null ? null : certs.FirstOrDefault(c => c.KeyId.AsSpan().SequenceEqual(id));
        }).ToList();

        // Revocation outranks everything else, including roles that have no certificate at all.
        if (held.Any(c => c?.Revoked == true)) return new(EidCertStateKind.Revoked);
        var known = held.Where(c => c is not null).Select(c => c!).ToList();
        if (known.Count == 0) return new(EidCertStateKind.None);
        // Expiry is checked before completeness, so a token with one expired certificate and one
        // missing role reports Expired, not None.
        if (known.Any(c => !c.IsValid(now))) return new(EidCertStateKind.Expired);
        // Some roles matched and some did not; a partial set counts as no usable certificate.
        if (known.Count < held.Count) return new(EidCertStateKind.None);
        var expiries = known.Where(c => c.NotAfter is not null)
            .Select(c => c.NotAfter!.Value).ToList();
        // Until stays null when no certificate states an expiry.
        DateTimeOffset? until = expiries.Count > 0 ? expiries.Min() : null;
        return new(revocationKnown ? EidCertStateKind.Valid : EidCertStateKind.Unknown, until);
    }
}
