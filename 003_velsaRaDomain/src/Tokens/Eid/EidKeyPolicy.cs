namespace velsaRa.Domain.Tokens.Eid;

/// <summary>The two key roles of an eID token.</summary>
public enum EidKeyRole
{
    Auth,
    Sign,
}

/// <summary>The CKA_ID of the authentication and the signing key of one key pair set.</summary>
public sealed record EidKeySet(byte[] Auth, byte[] Sign)
{
    public byte[] Id(EidKeyRole role) => role == EidKeyRole.Auth ? Auth : Sign;

    /// <summary>Both ids, in role order.</summary>
    public IEnumerable<byte[]> Ids => [Auth, Sign];

    /// <summary>Two sets are equal when they hold the same id bytes.</summary>
    public bool Equals(EidKeySet? other) =>
        other is not null && Auth.AsSpan().SequenceEqual(other.Auth) && Sign.AsSpan().SequenceEqual(other.Sign);

    public override int GetHashCode() => HashCode.Combine(Convert.ToHexString(Auth), Convert.ToHexString(Sign));
}

/// <summary>
/// The keys an issuance writes its certificates to: the set, whether it is the staged set, the
/// roles whose key has to be generated first (the others were kept from an interrupted attempt),
/// and whether the token already held certificates that the issuance replaces.
/// </summary>
public sealed record EidKeyPlan(EidKeySet Keys, IReadOnlyList<EidKeyRole> Generate, bool Renewal)
{
    public bool IsStaged => Keys.Equals(EidKeyPolicy.Staged);
}

/// <summary>
/// Where an eID token keeps its keys. The certified pair lives under the primary ids; a renewal
/// generates its new pair under the staged ids, so the old certificates keep working until the
/// new ones are written, after which the staged pair takes the primary ids.
/// </summary>
public static class EidKeyPolicy
{
    /// <summary>The key roles, in the order they are shown and written.</summary>
    public static IReadOnlyList<EidKeyRole> Roles { get; } = [EidKeyRole.Auth, EidKeyRole.Sign];

    /// <summary>The ids of the certified pair.</summary>
    public static EidKeySet Primary { get; } = new([0x01], [0x02]);

    /// <summary>The ids a renewal generates its new pair under.</summary>
    public static EidKeySet Staged { get; } = new([0x11], [0x12]);

    /// <summary>The CKA_LABEL of a role's key and certificate objects.</summary>
    public static string Label(EidKeyRole role, bool staged) =>
        (role == EidKeyRole.Auth ? "eID AUTH" : "eID SIGN") + (staged ? " (new)" : string.Empty);

    /// <summary>
    /// The id under which the token holds the role's certificate: the primary id when a
    /// certificate stands there, else the staged id when one stands there, else null.
    /// </summary>
    public static byte[]? KeyId(EidKeyRole role, IReadOnlyList<EidTokenObject> objects)
    {
        ArgumentNullException.ThrowIfNull(objects);
        return new[] { Primary.Id(role), Staged.Id(role) }
            .FirstOrDefault(id => Has(objects, EidObjectKind.Certificate, id));
    }

    /// <summary>
    /// The set whose ids both hold a certificate, the primary set first; null when neither set is
    /// complete.
    /// </summary>
    public static EidKeySet? CertifiedSet(IReadOnlyList<EidTokenObject> objects)
    {
        ArgumentNullException.ThrowIfNull(objects);
        return new[] { Primary, Staged }
            .FirstOrDefault(set => set.Ids.All(id => Has(objects, EidObjectKind.Certificate, id)));
    }

    /// <summary>
    /// The keys an issuance uses. A token holding any certificate under the primary ids renews
    /// into the staged set; one holding certificates only under the staged ids (a renewal whose
    /// rename did not finish) renews into the primary set; a token without certificates issues
    /// into the primary set. Roles whose private key already stands in the chosen set are kept.
    /// </summary>
    public static EidKeyPlan Plan(IReadOnlyList<EidTokenObject> objects)
    {
        ArgumentNullException.ThrowIfNull(objects);
        bool Certified(EidKeySet set) => set.Ids.Any(id => Has(objects, EidObjectKind.Certificate, id));
        var primaryUsed = Certified(Primary);
        var keys = primaryUsed ? Staged : Primary;
        var generate = Roles.Where(r => !Has(objects, EidObjectKind.PrivateKey, keys.Id(r))).ToList();
        return new EidKeyPlan(keys, generate, primaryUsed || Certified(Staged));
    }

    /// <summary>The ids to clear once <paramref name="keep"/> holds the new certificates: those of the other set.</summary>
    public static IEnumerable<byte[]> ObsoleteIds(EidKeySet keep)
    {
        ArgumentNullException.ThrowIfNull(keep);
        return (keep.Equals(Staged) ? Primary : Staged).Ids;
    }

    private static bool Has(IReadOnlyList<EidTokenObject> objects, EidObjectKind kind, byte[] id) =>
        objects.Any(o => o.Kind == kind && o.Id.AsSpan().SequenceEqual(id));
}
