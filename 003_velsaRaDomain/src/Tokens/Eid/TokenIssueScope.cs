using System.Collections.Generic;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// What the identity step of the issuance walkthrough may display for the token holder.
/// </summary>
public sealed record TokenIssueScope(
    TokenIssueScopeKind Kind,
    TokenIssuer? Issuer = null,
    TokenOrganization? Organization = null)
{
    /// <summary>
    /// <paramref name="hasCertificates"/> says whether the token holds certificates.
    /// <paramref name="representable"/> is the registration numbers of the organizations that
    /// may be represented; null while its download is pending.
    /// <paramref name="orgListFailed"/> says whether the organization list failed to load.
    /// <paramref name="caListPending"/> says whether the CA list is still pending when no
    /// issuer is resolved.
    /// </summary>
    public static TokenIssueScope Resolve(
        bool hasCertificates,
        TokenIssuer? issuer,
        IReadOnlySet<string>? representable,
        bool orgListFailed,
        bool caListPending)
    {
        // Checks run in priority order; with no certificates the holder picks the route, and no
        // issuer is shown.
        if (!hasCertificates) return new(TokenIssueScopeKind.Choose);
        // An unresolved issuer waits on the CA list while it is pending; once it has loaded, the
        // personnel route applies.
        if (issuer is null) return new(caListPending ? TokenIssueScopeKind.Pending : TokenIssueScopeKind.Personnel);
        // A personal issuer needs neither organization check below.
        if (issuer.Organization is not { } org) return new(TokenIssueScopeKind.Locked, TokenIssuer.Personal);
        // A failed list outranks a pending one, so a failed download never shows as Waiting.
        if (orgListFailed) return new(TokenIssueScopeKind.ListFailed);
        if (representable is null) return new(TokenIssueScopeKind.Waiting);
        // Membership is an exact string match on the organization's registration number.
        if (!representable.Contains(org.Etsi))
            return new(TokenIssueScopeKind.OrgNotRepresented, Organization: org);
        return new(TokenIssueScopeKind.Locked, issuer);
    }
}
