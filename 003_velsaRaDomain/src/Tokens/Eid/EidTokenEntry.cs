namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// Exactly one of Serial, Reader or ForeignSerial is set when built through the factories below;
/// IsToken, IsForeign and Id depend on that.
/// </summary>
public sealed record EidTokenEntry(string? Serial, string? Reader, string? ForeignSerial = null)
{
    /// <summary>
    ///     Creates a token entry backed by an initialized eID card.
    /// </summary>
    /// <param name="serial">PKCS#11 token serial number.</param>
    /// <returns>A token entry with the provided serial number.</returns>
    public static EidTokenEntry Token(string serial)
    {
        return new EidTokenEntry(serial, null);
    }

    /// <summary>
    ///     Creates a token entry backed by a blank or uninitialized eID card.
    /// </summary>
    /// <param name="reader">PC/SC reader name for the blank card.</param>
    /// <returns>A token entry with the provided reader name.</returns>
    public static EidTokenEntry Blank(string reader)
    {
        return new EidTokenEntry(null, reader);
    }

    /// <summary>
    ///     Creates a token entry describing an eID card from a different profile.
    /// </summary>
    /// <param name="serial">PKCS#11 token serial number of the foreign card.</param>
    /// <returns>A token entry tagged as foreign.</returns>
    public static EidTokenEntry Foreign(string serial)
    {
        // The serial goes into ForeignSerial, not Serial, so IsToken stays false for a card from
        // another profile.
        return new EidTokenEntry(null, null, serial);
    }

    /// <summary>
    ///     Gets a value indicating whether the entry refers to an initialized eID card.
    /// </summary>
    public bool IsToken => Serial is not null;

    /// <summary>
    ///     Gets a value indicating whether the entry refers to an eID card from another profile.
    /// </summary>
    public bool IsForeign => ForeignSerial is not null;

    /// <summary>
    ///     Gets the unique identifier used to track the entry.
    /// </summary>
    public string Id => Serial is not null ? $"t:{Serial}" : ForeignSerial is not null ? $"f:{ForeignSerial}" : $"r:{Reader}";
}
