namespace velsaRa.Domain.Pades;

/// <summary>How the visible signature field was placed.</summary>
public enum PadesPlacementStatus
{
    /// <summary>Placed where suggested.</summary>
    Placed,
    /// <summary>Placed, but the free-space search was not sure.</summary>
    Uncertain,
    /// <summary>Moved to stay inside the page.</summary>
    Clamped,
    /// <summary>Placed exactly where the caller asked.</summary>
    Custom,
    /// <summary>The chosen box covers visible page content.</summary>
    PlacementOverlapsVisibleContent,
}

/// <summary>State of a remote (phone-approved) digest signing request.</summary>
public enum DigestSignState
{
    Pending,
    Complete,
    Failed,
    Expired,
}

/// <summary>A started digest signing request: its id, the check value shown to the signer, and when it lapses.</summary>
public sealed record DigestSignSession(Guid SessionId, string Vc, DateTimeOffset? ExpiresAt);
