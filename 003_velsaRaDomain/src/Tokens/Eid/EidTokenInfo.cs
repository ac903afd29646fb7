namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// Represents token information specific to an eID card.
/// </summary>
public sealed record EidTokenInfo(
    string Label,
    string Manufacturer,
    string Model,
    string Serial,
    ulong Flags,
    int MinPinLength,
    int MaxPinLength,
    string SlotDescription)
{
    /// <summary>
    /// Token flag indicating that the user PIN has been initialized.
    /// </summary>
    public const ulong CkfUserPinInitialized = 0x00000008UL;

    /// <summary>
    /// Token flag indicating that the card has been initialized.
    /// </summary>
    public const ulong CkfTokenInitialized = 0x00000400UL;

    /// <summary>
    /// Token flag indicating that the user PIN count is low.
    /// </summary>
    public const ulong CkfUserPinCountLow = 0x00010000UL;

    /// <summary>
    /// Token flag indicating that the user PIN count is final try.
    /// </summary>
    public const ulong CkfUserPinFinalTry = 0x00020000UL;

    /// <summary>
    /// Token flag indicating that the user PIN is locked.
    /// </summary>
    public const ulong CkfUserPinLocked = 0x00040000UL;

    /// <summary>
    /// Token flag indicating that the Security Officer PIN is locked.
    /// </summary>
    public const ulong CkfSoPinLocked = 0x00400000UL;

    /// <summary>
    /// Get if the card is initialized
    /// </summary>
    public bool IsInitialized => (this.Flags & CkfTokenInitialized) != 0;

    /// <summary>
    /// Get if the user PIN is locked
    /// </summary>
    public bool IsUserPinLocked => (this.Flags & CkfUserPinLocked) != 0;

    /// <summary>
    /// Get if the Security Officer PIN is locked
    /// </summary>
    public bool IsSoPinLocked => (this.Flags & CkfSoPinLocked) != 0;
}
