/*
 * Wraps the real eID token service and checks the demo flag on every call, so a switch of mode
 * takes effect from the next call onward. In demo mode each operation runs on the in-memory demo
 * card through a Task.Run wrapper. Calls that name a card only proceed for the demo card's serial
 * and otherwise fail with TokenNotFound. Outside demo mode the arguments, including the
 * cancellation token, go to the real service unchanged.
 */
using System.Security.Cryptography;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Infrastructure.Demo;

/// <summary>
/// Routes eID token calls to the demo card while demo mode is active and to the real service
/// otherwise, the same way <see cref="DemoAwareTokenRegistry"/> does for the token registry.
/// </summary>
public sealed class DemoAwareEidTokenService : IEidTokenService
{
    private readonly IEidTokenService _real;
    private readonly DemoToken _token;

    public DemoAwareEidTokenService(IEidTokenService real, DemoToken token)
    {
        _real = real;
        _token = token;
    }

    /// <summary>
    /// Demo mode counts as available even when the real service reports no card or reader.
    /// </summary>
    public bool IsAvailable => DemoMode.IsActive || _real.IsAvailable;

    public Task<EidTokenSnapshot> SnapshotAsync(CancellationToken ct = default)
        => DemoMode.IsActive ? Task.FromResult(_token.Snapshot()) : _real.SnapshotAsync(ct);

    /// <summary>
    /// Initialization in demo mode goes through the helper without a serial check, so it runs
    /// whatever serial is passed.
    /// </summary>
    public Task InitializeAsync(string? serial, string? reader, string label, string pin, string puk, CancellationToken ct = default)
        => DemoMode.IsActive ? Demo(() => _token.Initialize(label, pin, puk)) : _real.InitializeAsync(serial, reader, label, pin, puk, ct);

    public Task<EidKeyPlan> PrepareIssuanceKeysAsync(string serial, string pin, CancellationToken ct = default)
        => DemoMode.IsActive ? Demo(serial, () => _token.PrepareIssuanceKeys(pin)) : _real.PrepareIssuanceKeysAsync(serial, pin, ct);

    public Task<byte[]> CsrAsync(string serial, string pin, byte[] keyId, CancellationToken ct = default)
        => DemoMode.IsActive ? Demo(serial, () => _token.Csr(pin, keyId)) : _real.CsrAsync(serial, pin, keyId, ct);

    /// <summary>
    /// A missing label becomes an empty string for the demo card.
    /// </summary>
    public Task<bool> CompleteIssuanceAsync(string serial, string pin, EidKeySet keys, byte[] authCertificate,
        byte[] signCertificate, string? tokenLabel, CancellationToken ct = default)
        => DemoMode.IsActive
            ? Demo(serial, () => _token.CompleteIssuance(pin, keys, authCertificate, signCertificate, tokenLabel ?? string.Empty, null))
            : _real.CompleteIssuanceAsync(serial, pin, keys, authCertificate, signCertificate, tokenLabel, ct);

    /// <summary>
    /// The demo card's void calls return true only so they fit the Func&lt;T&gt; shape of the
    /// serial-checked helper; callers still see a plain Task.
    /// </summary>
    public Task CancelIssuanceAsync(string serial, string pin, EidKeySet keys, CancellationToken ct = default)
        => DemoMode.IsActive ? Demo(serial, () => { _token.CancelIssuance(pin, keys); return true; }) : _real.CancelIssuanceAsync(serial, pin, keys, ct);

    /// <summary>Signs a random digest on the card and verifies it against the key's public point.</summary>
    public Task<bool> SignTestAsync(string serial, string pin, byte[] keyId, CancellationToken ct = default)
        => DemoMode.IsActive
            ? Demo(serial, () =>
            {
                // A fresh 32-byte random digest on each test; the result is whether the card's
                // signature verifies under the key's public point.
                var digest = RandomNumberGenerator.GetBytes(32);
                return EcP256.Verify(_token.PublicPoint(keyId), digest, _token.SignDigest(pin, keyId, digest));
            })
            : _real.SignTestAsync(serial, pin, keyId, ct);

    public Task ChangePinAsync(string serial, string oldPin, string newPin, CancellationToken ct = default)
        => DemoMode.IsActive ? Demo(serial, () => { _token.ChangePin(oldPin, newPin); return true; }) : _real.ChangePinAsync(serial, oldPin, newPin, ct);

    public Task UnblockPinAsync(string serial, string puk, string newPin, CancellationToken ct = default)
        => DemoMode.IsActive ? Demo(serial, () => { _token.Unblock(puk, newPin); return true; }) : _real.UnblockPinAsync(serial, puk, newPin, ct);

    /// <summary>
    /// No serial check here; the work runs on the thread pool and any exception faults the returned
    /// task.
    /// </summary>
    private static Task Demo(Action body) => Task.Run(body);

    /// <summary>Runs a demo card call for the demo card's serial; any other serial is not found.</summary>
    private static Task<T> Demo<T>(string serial, Func<T> body)
        => serial == DemoToken.Serial ? Task.Run(body) : Task.FromException<T>(new EidTokenException(EidTokenError.TokenNotFound));
}
