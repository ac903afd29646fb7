namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// One enumeration of the tokens, their objects and the cards in the
/// readers, with optional PIN retry counters and foreign tokens.
/// </summary>
public sealed record EidTokenSnapshot(
    IReadOnlyList<EidTokenInfo> Tokens,
    IReadOnlyDictionary<string, IReadOnlyList<EidTokenObject>> Objects,
    IReadOnlyList<EidCard> Cards,
    IReadOnlyDictionary<string, EidPinRetries>? Retries = null,
    IReadOnlyList<EidForeignToken>? Foreign = null)
{
    public static readonly EidTokenSnapshot Empty = new(
        [], new Dictionary<string, IReadOnlyList<EidTokenObject>>(), [], null, null);

    /// <summary>
    /// ATR of an ePass2003 card, compared under <see cref="EPass2003AtrMask"/>.
    /// </summary>
    private static readonly byte[] EPass2003Atr =
        [0x3B, 0x9F, 0x95, 0x81, 0x31, 0xFE, 0x9F, 0x00, 0x66, 0x46, 0x53, 0x05,
         0x00, 0x00, 0x00, 0x71, 0xDF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];

    /// <summary>
    /// The ATR positions that are compared.
    /// </summary>
    private static readonly byte[] EPass2003AtrMask =
        [0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
         0x00, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x00];

    /// <summary>
    /// Whether the ATR is that of an ePass2003 card, comparing only the
    /// masked positions.
    /// </summary>
    public static bool IsEPass2003(byte[] atr)
    {
        ArgumentNullException.ThrowIfNull(atr);
        // A longer or shorter ATR never matches, even if its leading bytes agree.
        if (atr.Length != EPass2003Atr.Length)
        {
            return false;
        }
        for (var i = 0; i < atr.Length; i++)
        {
            // Positions with a zero mask byte compare equal whatever the card sends, so those
            // bytes may vary from card to card.
            if ((atr[i] & EPass2003AtrMask[i]) != (EPass2003Atr[i] & EPass2003AtrMask[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The reader named by a slot description. The description is trimmed
    /// of spaces <i>and</i> NUL at both ends; a long description that was
    /// cut off matches the one reader it is a prefix of.
    /// </summary>
    public static string? ReaderName(string slotDescription, IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);
        // A null description is treated as empty. Slot descriptions come padded to a fixed width,
        // so trailing spaces and NUL must go before comparing with reader names.
        var description = (slotDescription ?? string.Empty).Trim(' ', '\0');
        if (description.Length == 0)
        {
            return null;
        }

        if (names.Contains(description))
        {
            return description;
        }

        // A description too short to have been cut off names no reader
        // unless it matches exactly; a prefix match would invent an
        // attribution.
        if (System.Text.Encoding.UTF8.GetByteCount(description) < 60)
        {
            return null;
        }

        var prefixed = names.Where(name => name.StartsWith(description, StringComparison.Ordinal)).ToList();
        // Two or more readers sharing the prefix leave the slot ambiguous, so it gets no reader at
        // all rather than the first match.
        return prefixed is [var single] ? single : null;
    }

    /// <summary>
    /// Reader name of a token's slot among the readers of the inserted cards.
    /// </summary>
    public string? ReaderName(EidTokenInfo token)
        => ReaderName(token.SlotDescription, Cards.Select(card => card.ReaderName).ToList());

    /// <summary>
    /// ePass2003 cards whose reader no token's slot names. With no tokens
    /// every ePass2003 card is listed; when any token's reader is unknown,
    /// none is.
    /// </summary>
    public IReadOnlyList<EidCard> UnboundCards
    {
        get
        {
            var seen = Cards.Where(card => IsEPass2003(card.Atr)).ToList();
            if (Tokens.Count == 0)
            {
                return seen;
            }

            var known = Tokens.Select(ReaderName).OfType<string>().ToList();
            // A single token whose reader cannot be named could sit on any card, so no card is
            // reported unbound rather than risk calling a used card blank.
            return known.Count != Tokens.Count
                ? Array.Empty<EidCard>()
                : seen.Where(card => !known.Contains(card.ReaderName)).ToList();
        }
    }

    /// <summary>
    /// The foreign tokens, or none.
    /// </summary>
    public IReadOnlyList<EidForeignToken> ForeignTokens => Foreign ?? Array.Empty<EidForeignToken>();

    /// <summary>
    /// Unbound cards that no foreign token sits on.
    /// </summary>
    public IReadOnlyList<EidCard> BlankCards
    {
        get
        {
            var foreign = ForeignTokens;
            if (foreign.Any(f => f.ReaderName is null))
            {
                // A foreign token without a reader could sit on any of the
                // cards, so none is listed as blank.
                return Array.Empty<EidCard>();
            }

            return UnboundCards.Where(c => !foreign.Any(f => f.ReaderName == c.ReaderName)).ToList();
        }
    }

    /// <summary>
    /// One entry per token, then per blank card, then per foreign token.
    /// </summary>
    public IReadOnlyList<EidTokenEntry> Entries =>
        Tokens.Select(t => EidTokenEntry.Token(t.Serial))
            .Concat(BlankCards.Select(c => EidTokenEntry.Blank(c.ReaderName)))
            .Concat(ForeignTokens.Select(f => EidTokenEntry.Foreign(f.Serial)))
            .ToList();

    public EidForeignToken? ForeignOf(string serial)
        => ForeignTokens.FirstOrDefault(f => f.Serial == serial);

    /// <summary>
    /// Adds as foreign tokens the vendor tokens that are initialised or hold
    /// certificates, are not one of the snapshot's own tokens, and sit on an
    /// unbound card (or on an unnamed slot while unbound cards exist).
    /// </summary>
    public EidTokenSnapshot WithVendorTokens(IReadOnlyList<EidVendorToken> vendorTokens)
    {
        ArgumentNullException.ThrowIfNull(vendorTokens);
        var blanks = UnboundCards.Select(c => c.ReaderName).ToList();
        var readers = Cards.Select(c => c.ReaderName).ToList();
        var tokenSerials = Tokens.Select(t => t.Serial).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var found = new List<EidForeignToken>(ForeignTokens);
        foreach (var v in vendorTokens)
        {
            if (!v.IsInitialized && v.Certificates.Count == 0)
            {
                continue;
            }

            // A vendor token carrying the serial of one of the tokens is that
            // token seen again, not a foreign card.
            if (v.Serial.Length > 0 && tokenSerials.Contains(v.Serial))
            {
                continue;
            }

            var reader = ReaderName(v.SlotDescription, readers);
            // A vendor token with no named reader is kept only while some unbound card exists for
            // it to sit on. A named reader must be one of the unbound cards.
            if (reader is null ? blanks.Count == 0 : !blanks.Contains(reader))
            {
                continue;
            }

            // Serials are compared ignoring case, as with the own tokens, so the same card
            // reported twice, or already among the foreign tokens, is added once.
            if (found.Any(f => string.Equals(f.Serial, v.Serial, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            found.Add(new EidForeignToken(
                reader, v.Label, v.Manufacturer, v.Model, v.Serial, v.Certificates));
        }

        // The snapshot is not changed; a copy carries the foreign tokens. Tokens already foreign
        // are kept and the new ones follow them.
        return this with { Foreign = found };
    }

    public IReadOnlyList<EidTokenObject> ObjectsOf(string serial)
        => Objects.TryGetValue(serial, out var items) ? items : Array.Empty<EidTokenObject>();

    public EidPinRetries? RetriesOf(string serial)
        => Retries is not null && Retries.TryGetValue(serial, out var value) ? value : null;

    /// <summary>
    /// Reader of a token's slot; failing that, with exactly one card and one
    /// token, that card's reader.
    /// </summary>
    public string? NativeReader(EidTokenInfo token)
    {
        var hosted = ReaderName(token);
        if (hosted is not null)
        {
            return hosted;
        }

        // Falling back is only sound when the pairing cannot be wrong: one card and one token.
        return Cards is [var single] && Tokens.Count == 1 ? single.ReaderName : null;
    }
}
