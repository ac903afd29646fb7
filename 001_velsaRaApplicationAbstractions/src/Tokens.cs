namespace velsaRa.Application.Abstractions;

using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;
using velsaRa.Domain.Tokens.Eid;

/// <summary>An open session on one token. Disposing it logs out and closes the session.</summary>
public interface ITokenSession : IDisposable, IAsyncDisposable
{
    TokenInfo Info { get; }
    bool IsLoggedIn { get; }
    Task<Result> LoginAsync(string pin, CancellationToken ct = default);
    Task<Result> LogoutAsync(CancellationToken ct = default);
    Task<Result> ChangePinAsync(string oldPin, string newPin, CancellationToken ct = default);
    Task<Result<IReadOnlyList<TokenObject>>> ListObjectsAsync(CancellationToken ct = default);
    Task<Result<byte[]>> ReadCertificateAsync(string objectId, CancellationToken ct = default);
    Task<Result<byte[]>> SignAsync(string keyId, byte[] data, SigningAlg algorithm, CancellationToken ct = default);
    Task<Result<TokenObject>> GenerateKeyPairAsync(KeyParams parameters, CancellationToken ct = default);
    Task<Result<TokenObject>> ImportCertificateAsync(byte[] derCert, string keyId, string label, CancellationToken ct = default);
    Task<Result<string>> BuildCsrAsync(string keyId, string subjectCn, CancellationToken ct = default);
    Task<Result> InstallIssuedCertificateAsync(byte[] derCert, CancellationToken ct = default);
    Task<Result> DeleteObjectAsync(string objectId, TokenObjectKind kind, CancellationToken ct = default);
}

/// <summary>One token library (e.g. a PKCS#11 module) and the tokens it sees.</summary>
public interface ICryptoTokenProvider
{
    string Id { get; }
    string DisplayName { get; }
    TokenBackend Backend { get; }
    bool IsAvailable { get; }
    Task<Result<IReadOnlyList<TokenInfo>>> ListTokensAsync(CancellationToken ct = default);
    Task<Result<ITokenSession>> OpenSessionAsync(string tokenId, string? pin = null, CancellationToken ct = default);
    Task<Result> InitializeTokenAsync(string tokenId, string soPin, string label, string newUserPin, CancellationToken ct = default);
    Task<Result> UnlockUserPinAsync(string tokenId, string soPin, string newUserPin, CancellationToken ct = default);
    Task<Result> ChangeSoPinAsync(string tokenId, string oldSoPin, string newSoPin, CancellationToken ct = default);
    Task<Result<BiometricEnrollOutcome>> EnrollFingerprintAsync(string tokenId, string userPin, CancellationToken ct = default);
}

/// <summary>A token together with the provider that found it.</summary>
public sealed record DiscoveredToken(ICryptoTokenProvider Provider, TokenInfo Info);

/// <summary>All token providers, addressed by provider id.</summary>
public interface ITokenRegistry
{
    IReadOnlyList<ICryptoTokenProvider> Providers { get; }
    Task<Result<IReadOnlyList<DiscoveredToken>>> DiscoverAllAsync(CancellationToken ct = default);
    Task<Result<ITokenSession>> OpenAsync(string providerId, string tokenId, string? pin = null, CancellationToken ct = default);
    Task<Result> InitializeTokenAsync(string providerId, string tokenId, string soPin, string label, string newUserPin, CancellationToken ct = default);
    Task<Result> UnlockUserPinAsync(string providerId, string tokenId, string soPin, string newUserPin, CancellationToken ct = default);
    Task<Result> ChangeSoPinAsync(string providerId, string tokenId, string oldSoPin, string newSoPin, CancellationToken ct = default);
}

/// <summary>Raised when a token or card reader comes or goes.</summary>
public interface ITokenPresenceWatcher
{
    event EventHandler? Changed;
}

/// <summary>What the device remembers per token serial: an approved issuance not yet written, and the token's issuer.</summary>
public interface ITokenRecordStore
{
    /// <summary>The pending issuance of the token, or null when there is none or it is no longer live at <paramref name="now"/>.</summary>
    TokenPendingIssuance? Pending(string serial, DateTimeOffset now);
    void SavePending(TokenPendingIssuance record);
    void ClearPending(string serial);
    TokenIssuer? Issuer(string serial);
    void RememberIssuer(TokenIssuer issuer, string serial);
}

/// <summary>The eID CA's revocation list.</summary>
public interface ITokenRevocationService
{
    /// <summary>The serials (hex, as <see cref="CertificateSerial.Hex(string)"/> writes them) of the given certificates that are revoked; null when the list cannot be read.</summary>
    Task<IReadOnlySet<string>?> RevokedSerialsAsync(IEnumerable<byte[]> certificates, CancellationToken ct = default);
}

/// <summary>The two certificate requests of a token issuance, with the token and the organization it is for.</summary>
public sealed record TokenCsrPair(byte[] Auth, byte[] Sign, string? TokenSerial, string? TokenLabel, string? OnBehalfOf);

/// <summary>A started issuance: its id, the code the approver confirms, when it lapses, and the serials it supersedes.</summary>
public sealed record TokenEnrollmentSession(string SessionId, string VerificationCode, string? ExpiresAt, IReadOnlyList<string> Supersedes);

/// <summary>One issued certificate.</summary>
public sealed record TokenIssuedCertificate(byte[] Der, string? SerialHex, string? NotAfter);

/// <summary>Token certificate issuance through the portal.</summary>
public interface ITokenEnrollmentService
{
    bool IsEnabled { get; }
    /// <summary>The serials of the certificates the issuance would supersede.</summary>
    Task<IReadOnlyList<string>> DryRunAsync(TokenCsrPair csrs, CancellationToken ct = default);
    Task<TokenEnrollmentSession> StartAsync(TokenCsrPair csrs, IReadOnlyList<string>? warned = null, CancellationToken ct = default);
    Task WaitForIssuanceAsync(string sessionId, CancellationToken ct = default);
    Task<TokenIssuedCertificates> ResultAsync(string sessionId, CancellationToken ct = default);
}
