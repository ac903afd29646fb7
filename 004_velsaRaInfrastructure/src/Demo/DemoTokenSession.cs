/*
 * Implements a token session over an in-memory DemoToken, turning its exceptions into Result
 * failures. Login stores the PIN only after the demo token accepts it. SignAsync passes that
 * stored PIN on for every signature, and LogoutAsync and both dispose methods clear it. Object ids
 * travel as hex strings: ListObjectsAsync encodes raw ids with Convert.ToHexString, and the
 * certificate and signing calls decode them back, answering not found when the text isn't valid
 * hex. Key generation, import, CSR, install and delete are refused with demo_mode.
 */
using System.Security.Cryptography;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;

namespace velsaRa.Infrastructure.Demo;

public sealed class DemoTokenSession : ITokenSession
{
    private readonly DemoToken _token;
    private string? _pin;

    public DemoTokenSession(DemoToken token, TokenInfo info)
    {
        _token = token;
        Info = info;
    }

    public TokenInfo Info { get; }
    public bool IsLoggedIn => _pin is not null;

    public Task<Result> LoginAsync(string pin, CancellationToken ct = default)
    {
        try
        {
            _token.Login(pin);
            // Set only after Login returns without throwing, so a wrong PIN leaves IsLoggedIn as
            // it was.
            _pin = pin;
            return Task.FromResult(Result.Success());
        }
        catch (EidTokenException ex)
        {
            // A locked PIN is reported as pin_locked; every other token error is reported as
            // pin_incorrect, both as unauthorized.
            return Task.FromResult(Result.Failure(ApiError.Unauthorized(ex.Error == EidTokenError.PinLocked ? "pin_locked" : "pin_incorrect")));
        }
    }

    public Task<Result> LogoutAsync(CancellationToken ct = default)
    {
        _pin = null;
        return Task.FromResult(Result.Success());
    }

    public Task<Result> ChangePinAsync(string oldPin, string newPin, CancellationToken ct = default)
    {
        try
        {
            _token.ChangePin(oldPin, newPin);
            // The stored PIN follows the change only for a logged-in session, so later signatures
            // use the new PIN; a logged-out session stays logged out.
            if (_pin is not null)
            {
                _pin = newPin;
            }

            return Task.FromResult(Result.Success());
        }
        catch (EidTokenException ex)
        {
            return Task.FromResult(Result.Failure(ApiError.Unauthorized(ex.Error == EidTokenError.PinLocked ? "pin_locked" : "pin_incorrect")));
        }
    }

    /// <summary>
    /// Kinds other than certificate, data and public key map to PrivateKey. Certificates report
    /// X.509 and a bit size of the value's byte length times eight (a 700-byte value gives 5600,
    /// and a null value gives 0); every other object reports EC 256.
    /// </summary>
    public Task<Result<IReadOnlyList<TokenObject>>> ListObjectsAsync(CancellationToken ct = default) =>
        Task.FromResult(Result<IReadOnlyList<TokenObject>>.Success(
            _token.Objects().Select(o => new TokenObject(
                Convert.ToHexString(o.Id),
                o.Label,
                o.Kind switch
                {
                    Domain.Tokens.Eid.EidObjectKind.Certificate => TokenObjectKind.Certificate,
                    Domain.Tokens.Eid.EidObjectKind.Data => TokenObjectKind.Data,
                    Domain.Tokens.Eid.EidObjectKind.PublicKey => TokenObjectKind.PublicKey,
                    _ => TokenObjectKind.PrivateKey,
                },
                o.Kind == Domain.Tokens.Eid.EidObjectKind.Certificate ? "X.509" : "EC",
                o.Kind == Domain.Tokens.Eid.EidObjectKind.Certificate ? (o.Value?.Length ?? 0) * 8 : 256,
                o.Kind == Domain.Tokens.Eid.EidObjectKind.Data,
                false)).ToList()));

    public Task<Result<byte[]>> ReadCertificateAsync(string objectId, CancellationToken ct = default)
    {
        // An id that isn't valid hex skips the lookup and ends in certificate_not_found, the same
        // as an unknown certificate.
        var der = TryHex(objectId) is { } id ? _token.Certificate(id) : null;
        return Task.FromResult(der is null ? Result<byte[]>.Failure(ApiError.NotFound("certificate_not_found")) : Result<byte[]>.Success(der));
    }

    public Task<Result<byte[]>> SignAsync(string keyId, byte[] data, SigningAlg algorithm, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(data);
        // Checked before decoding the key id, so a logged-out caller gets pin_required even for a
        // malformed id.
        if (_pin is null)
        {
            return Task.FromResult(Result<byte[]>.Failure(ApiError.Unauthorized("pin_required")));
        }

        if (TryHex(keyId) is not { } id)
        {
            return Task.FromResult(Result<byte[]>.Failure(ApiError.NotFound("key_not_found")));
        }

        // The card signs a 32-byte digest: whole messages are hashed here first,
        // pre-hashed input is passed through as it is.
        var digest = algorithm switch
        {
            SigningAlg.Ecdsa256Raw => SHA256.HashData(data),
            SigningAlg.PreHashed => data,
            _ => null,
        };
        // Ecdsa256Raw hashes input of any length to 32 bytes. PreHashed input must already be 32
        // bytes: a 48-byte digest fails here. Any other algorithm yields null and fails the same
        // way.
        if (digest is not { Length: 32 })
        {
            return Task.FromResult(Result<byte[]>.Failure(ApiError.BadRequest("mechanism_unsupported")));
        }

        try
        {
            return Task.FromResult(Result<byte[]>.Success(_token.SignDigest(_pin, id, digest)));
        }
        catch (EidTokenException ex)
        {
            // A locked PIN is reported as pin_locked; any other token error becomes sign_failed.
            return Task.FromResult(Result<byte[]>.Failure(ApiError.Unauthorized(
                ex.Error == EidTokenError.PinLocked ? "pin_locked" : "sign_failed")));
        }
    }

    public Task<Result<TokenObject>> GenerateKeyPairAsync(KeyParams parameters, CancellationToken ct = default) =>
        Task.FromResult(Result<TokenObject>.Failure(ApiError.Forbidden("demo_mode")));

    public Task<Result<TokenObject>> ImportCertificateAsync(byte[] derCert, string keyId, string label, CancellationToken ct = default) =>
        Task.FromResult(Result<TokenObject>.Failure(ApiError.Forbidden("demo_mode")));

    public Task<Result<string>> BuildCsrAsync(string keyId, string subjectCn, CancellationToken ct = default) =>
        Task.FromResult(Result<string>.Failure(ApiError.Forbidden("demo_mode")));

    public Task<Result> InstallIssuedCertificateAsync(byte[] derCert, CancellationToken ct = default) =>
        DemoAwareTokenRegistry.Refused();

    public Task<Result> DeleteObjectAsync(string objectId, TokenObjectKind kind, CancellationToken ct = default) =>
        DemoAwareTokenRegistry.Refused();

    public ValueTask DisposeAsync()
    {
        _pin = null;
        return ValueTask.CompletedTask;
    }

    public void Dispose() => _pin = null;

    /// <summary>
    /// Convert.FromHexString throws FormatException for odd-length text or non-hex characters; that
    /// case returns null so callers can answer not found.
    /// </summary>
    private static byte[]? TryHex(string value)
    {
        try
        {
            return Convert.FromHexString(value);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
