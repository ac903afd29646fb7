/*
 * Declares the error codes and service contracts the application layer works through for eID
 * tokens, PAdES signing, citizen certificate lists, a desktop activity log and a signing bridge.
 * Only signatures are given here, so behaviour comes from the implementations. The issuance
 * members pass their results on: PrepareIssuanceKeysAsync yields a key plan, CsrAsync and
 * SignTestAsync take a key id, and CompleteIssuanceAsync and CancelIssuanceAsync take the key set.
 * IEidPades splits signing into Prepare and CompleteAsync, and the second one takes a state buffer
 * and a signature as bytes.
 */
namespace velsaRa.Application.Abstractions;

using System.Threading;
using System.Threading.Tasks;
using velsaRa.Domain.Certificates;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;
using velsaRa.Domain.Tokens.Eid;

public enum EidTokenError
{
    /// <summary>
    /// These values have no explicit numbers, so each one's value is its position. Inserting or
    /// reordering a value shifts every value after it, which matters wherever the numbers are
    /// stored or compared.
    /// </summary>
    NotBundled, TokenNotFound, MultipleTokens, PinIncorrect, PinLocked, PinLengthInvalid,
    CertificateKeyMismatch, FormatNeedsSingleToken, ToolFailed, Pkcs11, PukIncorrect, PukBlocked,
    SingleReaderRequired, Card,
    /// <summary>The token's reader cannot be told apart from the others, or the named reader holds no blank card.</summary>
    ReaderMismatch,
    /// <summary>The card's PC/SC reader, needed for a direct card command, cannot be named.</summary>
    NativeReaderMissing,
    /// <summary>No object (key or certificate) with the given id is on the token.</summary>
    ObjectNotFound
}

public interface ICitizenCertificateService
{
    Task<Result<CitizenCertificateList>> ListAsync(CancellationToken ct = default);
}

public interface IDesktopActivityLog
{
    IReadOnlyList<DashboardActivity> Entries { get; }
    void Record(string type, string result, string? detail = null);
}

public interface IEidPades
{
    Result<PadesPrepared> Prepare(byte[] pdf, PadesPrepareOptions options);
    Result<PadesSuggestion> SuggestPlacement(byte[] pdf, PadesAppearance appearance);
    Task<Result<PadesCompleted>> CompleteAsync(byte[] state, byte[] signature, CancellationToken ct = default);
}

/// <summary>
/// Every member except InitializeAsync names the token by serial. InitializeAsync takes a nullable
/// serial and reader, so the implementation must choose the token when they are omitted.
/// </summary>
public interface IEidTokenService
{
    bool IsAvailable { get; }
    Task<EidTokenSnapshot> SnapshotAsync(CancellationToken ct = default);
    Task InitializeAsync(string? serial, string? reader, string label, string pin, string puk,
        CancellationToken ct = default);
    Task<EidKeyPlan> PrepareIssuanceKeysAsync(string serial, string pin, CancellationToken ct = default);
    Task<byte[]> CsrAsync(string serial, string pin, byte[] keyId, CancellationToken ct = default);
    Task<bool> CompleteIssuanceAsync(string serial, string pin, EidKeySet keys, byte[] authCertificate,
        byte[] signCertificate, string? tokenLabel, CancellationToken ct = default);
    Task CancelIssuanceAsync(string serial, string pin, EidKeySet keys, CancellationToken ct = default);
    Task<bool> SignTestAsync(string serial, string pin, byte[] keyId, CancellationToken ct = default);
    Task ChangePinAsync(string serial, string oldPin, string newPin, CancellationToken ct = default);
    Task UnblockPinAsync(string serial, string puk, string newPin, CancellationToken ct = default);
}

public interface IEsignBridgeService
{
    bool IsRunning { get; }
    int WsPort { get; }
    void Start();
    void Stop();
    /// <summary>
    /// Both arguments are nullable, and ClearIdentity is a separate member for removing the
    /// identity.
    /// </summary>
    void SetIdentity(string? personId, byte[]? certificateDer);
    void ClearIdentity();
}
