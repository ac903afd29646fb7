using System;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// The device's record of an approved online issuance: approval stays open for 24h.
/// `Staged` selects the key set. `Organization` is the issuing organization;
/// null means the personal route.
/// </summary>
public sealed record TokenPendingIssuance(
    string SessionId,
    string TokenSerial,
    DateTimeOffset ApprovedAt,
    bool Staged,
    TokenOrganization? Organization)
{
    /// <summary>
    /// IsLive treats the window as open only while under this span, so at exactly 24h the session
    /// is no longer live.
    /// </summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

    /// <summary>The key set this pending session selects.</summary>
    public EidKeySet Keys => Staged ? EidKeyPolicy.Staged : EidKeyPolicy.Primary;

    /// <summary>
    /// A missing organization maps to the personal issuer, the same rule used in cache resolution.
    /// </summary>
    public TokenIssuer Issuer => Organization is { } org ? TokenIssuer.For(org) : TokenIssuer.Personal;

    /// <summary>Whether the 24h approval window is still open.</summary>
    public bool IsLive(DateTimeOffset now) => now - ApprovedAt < Lifetime;

    /// <summary>
    /// The server expired or forgot the session: status 410, or the codes `result_expired`,
    /// `RESULT_EXPIRED` or `token_session_not_found`.
    /// </summary>
    public static bool IsExpired(int status, string? code) =>
        status == 410 || code is "result_expired" or "RESULT_EXPIRED" or "token_session_not_found";
}
