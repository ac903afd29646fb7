namespace velsaRa.Domain.Tokens;

/// <summary>The library a token provider talks through.</summary>
public enum TokenBackend
{
    Pkcs11,
}

/// <summary>What a token's flags say it has set up.</summary>
public sealed record TokenCapabilities(bool SoPinInitialized);

/// <summary>A token found in a slot: its provider-scoped <see cref="Id"/> and the token info fields.</summary>
public sealed record TokenInfo(
    string Id,
    string Label,
    string Manufacturer,
    string Model,
    string SerialNumber,
    string SlotDescription,
    TokenCapabilities Capabilities);

/// <summary>Class of a token object.</summary>
public enum TokenObjectKind
{
    Certificate,
    PrivateKey,
    PublicKey,
    Data,
}

/// <summary>
/// One object on a token. <see cref="Id"/> is the object's CKA_ID in hex; <see cref="Algorithm"/>
/// is "X.509" for certificates or the key type ("EC", "RSA"); <see cref="KeySizeBits"/> the key
/// size (or the certificate size in bits). <see cref="CanSign"/> defaults to "is a private key".
/// </summary>
public sealed record TokenObject(
    string Id,
    string? Label,
    TokenObjectKind Kind,
    string Algorithm,
    int KeySizeBits,
    bool IsPrivate,
    bool IsModifiable)
{
    public bool CanSign { get; init; } = Kind == TokenObjectKind.PrivateKey;
}

/// <summary>
/// The signing mechanism asked of a token. <see cref="Ecdsa256Raw"/> hashes the data with SHA-256
/// and returns a raw r‖s ECDSA signature; <see cref="PreHashed"/> signs a 32-byte digest as is.
/// </summary>
public enum SigningAlg
{
    Ecdsa256Raw,
    PreHashed,
    RsaPkcs1Sha256,
}

/// <summary>Parameters of a key pair to generate on a token.</summary>
public sealed record KeyParams(string Label, string KeyId, string Algorithm = "EC", int KeySizeBits = 256);

/// <summary>Result of a fingerprint enrolment on a biometric token.</summary>
public sealed record BiometricEnrollOutcome(bool Enrolled, int? RemainingSamples = null);
