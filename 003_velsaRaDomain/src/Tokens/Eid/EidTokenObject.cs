namespace velsaRa.Domain.Tokens.Eid;

/// <summary>Class of an object on an eID token.</summary>
public enum EidObjectKind
{
    Certificate,
    PrivateKey,
    PublicKey,
    Data,
    Other,
}

/// <summary>
/// One object on an eID token: its class, CKA_ID, label, key type ("EC", "RSA" or empty) and value
/// (the DER for a certificate, the uncompressed EC point for an EC public key, else null).
/// </summary>
public sealed record EidTokenObject(EidObjectKind Kind, byte[] Id, string Label, string KeyType, byte[]? Value)
{
    /// <summary>The id in lower-case hex, the form <see cref="EidTokenCertificate.KeyIdHex"/> uses.</summary>
    public string IdHex => Convert.ToHexString(Id).ToLowerInvariant();
}
