/*
 * Exposes the bundled OpenSC PKCS#11 module as a token provider that loads the module only while
 * it is in use. One-shot operations go through WithModule, which waits on the bundle's gate,
 * builds a fresh inner provider via Load, runs one call and then unloads and releases.
 * OpenSessionAsync instead hands both the loaded module and the held gate to a GatedSession, so
 * the gate stays taken until that session is disposed. Any other call on this provider waits on
 * the gate until then, so a caller that never disposes a session blocks every later operation.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;
using velsaRa.Infrastructure.Tokens.Pkcs11;
using Microsoft.Extensions.Logging;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>
/// A <see cref="Pkcs11TokenProvider"/> over the bundled OpenSC module.
/// </summary>
/// <remarks>
/// The inner provider is created for the bundled module only, and each load / use / unload cycle
/// is serialised through the bundle's gate: while an operation or an open session holds the
/// module, no other operation can load it.
/// </remarks>
public sealed class BundledOpenScTokenProvider : ICryptoTokenProvider
{
    private readonly OpenScBundle _bundle;
    private readonly ILogger<Pkcs11TokenProvider> _logger;

    public BundledOpenScTokenProvider(OpenScBundle bundle, ILogger<Pkcs11TokenProvider> logger)
    {
        _bundle = bundle;
        _logger = logger;
    }

    /// <summary>Absolute path of the bundled module.</summary>
    public string ModulePath => _bundle.ModulePath;

    public string Id => "pkcs11:opensc-pkcs11";
    public string DisplayName => "PKCS#11 (opensc-pkcs11.dll)";
    public TokenBackend Backend => TokenBackend.Pkcs11;

    /// <summary>
    /// Only checks that the module file exists; nothing is loaded, so a present but unloadable
    /// module still reports true.
    /// </summary>
    public bool IsAvailable => File.Exists(_bundle.ModulePath);

    public Task<Result<IReadOnlyList<TokenInfo>>> ListTokensAsync(CancellationToken ct = default)
        => WithModule(p => p.ListTokensAsync(ct), ct);

    public async Task<Result<ITokenSession>> OpenSessionAsync(
        string tokenId, string? pin = null, CancellationToken ct = default)
    {
        // The wait happens before the try, so a cancelled wait throws without reaching the catch
        // and never releases a gate it did not take.
        await _bundle.Gate.WaitAsync(ct).ConfigureAwait(false);
        Pkcs11TokenProvider? inner = null;
        try
        {
            inner = Load();
            var opened = await inner.OpenSessionAsync(tokenId, pin, ct).ConfigureAwait(false);

            // A failed open produces no session to own the module, so it is unloaded and the gate
            // released here before the failure is returned.
            if (opened.IsFailure)
            {
                Unload(inner);
                _bundle.Gate.Release();
                return opened;
            }

            // The session keeps the module alive: unloading while it is open would rip the rug out
            // of every later operation on the token. Disposing the session unloads the module and
            // releases the gate.
            var owner = inner;
            return Result<ITokenSession>.Success(new GatedSession(opened.Value, () =>
            {
                Unload(owner);
                _bundle.Gate.Release();
            }));
        }
        catch
        {
            // Load itself may have thrown, leaving inner null; then there is nothing to unload and
            // only the gate is released before rethrowing.
            if (inner is not null)
            {
                Unload(inner);
            }

            _bundle.Gate.Release();
            throw;
        }
    }

    public Task<Result> InitializeTokenAsync(
        string tokenId, string soPin, string label, string newUserPin, CancellationToken ct = default)
        => WithModule(p => p.InitializeTokenAsync(tokenId, soPin, label, newUserPin, ct), ct);

    public Task<Result> UnlockUserPinAsync(
        string tokenId, string soPin, string newUserPin, CancellationToken ct = default)
        => WithModule(p => p.UnlockUserPinAsync(tokenId, soPin, newUserPin, ct), ct);

    public Task<Result> ChangeSoPinAsync(
        string tokenId, string oldSoPin, string newSoPin, CancellationToken ct = default)
        => WithModule(p => p.ChangeSoPinAsync(tokenId, oldSoPin, newSoPin, ct), ct);

    public Task<Result<BiometricEnrollOutcome>> EnrollFingerprintAsync(
        string tokenId, string userPin, CancellationToken ct = default)
        => WithModule(p => p.EnrollFingerprintAsync(tokenId, userPin, ct), ct);

    /// <summary>Load the bundled module, run one complete operation, unload, release the gate.</summary>
    private async Task<T> WithModule<T>(Func<Pkcs11TokenProvider, Task<T>> body, CancellationToken ct)
    {
        // Taken outside both try blocks for the same reason as in OpenSessionAsync: a cancelled
        // wait must not release the gate.
        await _bundle.Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Load sits inside the outer try so the gate is still released if building the
            // provider throws; the inner try unloads even when the body throws.
            var inner = Load();
            try
            {
                return await body(inner).ConfigureAwait(false);
            }
            finally
            {
                Unload(inner);
            }
        }
        finally
        {
            _bundle.Gate.Release();
        }
    }

    /// <summary>
    /// Each call builds a new inner provider after exporting the bundle configuration; the caller
    /// owns it and must pass it to Unload exactly once.
    /// </summary>
    private Pkcs11TokenProvider Load()
    {
        // Export the bundle's configuration before the module is loaded.
        _bundle.ExportConfigToProcess(false);
        return new Pkcs11TokenProvider(_bundle.ModulePath, _logger, bundledOnly: true);
    }

    /// <summary>
    /// Dispose failures are logged and swallowed, so inside the finally blocks they never replace
    /// the operation's own result or exception, and the gate release that follows still runs.
    /// </summary>
    private void Unload(Pkcs11TokenProvider inner)
    {
        try
        {
            inner.Dispose();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Bundled OpenSC unload failed");
        }
    }

    /// <summary>A token session that releases the bundled module when it is disposed.</summary>
    private sealed class GatedSession : ITokenSession
    {
        private readonly ITokenSession _inner;
        /// <summary>
        /// Holds the unload-and-release action until the first Dispose clears it to null.
        /// </summary>
        private Action? _release;

        public GatedSession(ITokenSession inner, Action release)
        {
            _inner = inner;
            _release = release;
        }

        /// <summary>
        /// Every session member below forwards to the inner session unchanged; only disposal
        /// involves the gate.
        /// </summary>
        public TokenInfo Info => _inner.Info;
        public bool IsLoggedIn => _inner.IsLoggedIn;

        public Task<Result> LoginAsync(string pin, CancellationToken ct = default)
            => _inner.LoginAsync(pin, ct);

        public Task<Result> LogoutAsync(CancellationToken ct = default)
            => _inner.LogoutAsync(ct);

        public Task<Result> ChangePinAsync(string oldPin, string newPin, CancellationToken ct = default)
            => _inner.ChangePinAsync(oldPin, newPin, ct);

        public Task<Result<IReadOnlyList<TokenObject>>> ListObjectsAsync(CancellationToken ct = default)
            => _inner.ListObjectsAsync(ct);

        public Task<Result<byte[]>> ReadCertificateAsync(string objectId, CancellationToken ct = default)
            => _inner.ReadCertificateAsync(objectId, ct);

        public Task<Result<byte[]>> SignAsync(
            string keyId, byte[] data, SigningAlg algorithm, CancellationToken ct = default)
            => _inner.SignAsync(keyId, data, algorithm, ct);

        public Task<Result<TokenObject>> GenerateKeyPairAsync(
            KeyParams parameters, CancellationToken ct = default)
            => _inner.GenerateKeyPairAsync(parameters, ct);

        public Task<Result<TokenObject>> ImportCertificateAsync(
            byte[] derCert, string keyId, string label, CancellationToken ct = default)
            => _inner.ImportCertificateAsync(derCert, keyId, label, ct);

        public Task<Result<string>> BuildCsrAsync(
            string keyId, string subjectCn, CancellationToken ct = default)
            => _inner.BuildCsrAsync(keyId, subjectCn, ct);

        public Task<Result> InstallIssuedCertificateAsync(
            byte[] derCert, CancellationToken ct = default)
            => _inner.InstallIssuedCertificateAsync(derCert, ct);

        public Task<Result> DeleteObjectAsync(
            string objectId, TokenObjectKind kind, CancellationToken ct = default)
            => _inner.DeleteObjectAsync(objectId, kind, ct);

        public void Dispose()
        {
            // The atomic swap hands the action to exactly one caller, so repeated or concurrent
            // Dispose calls release the gate at most once; later callers see null and return.
            var release = Interlocked.Exchange(ref _release, null);
            if (release is null)
            {
                return;
            }

            try
            {
                // The token session is closed before its module is unloaded, and the finally block
                // still unloads and releases the gate if this Dispose throws.
                _inner.Dispose();
            }
            finally
            {
                release();
            }
        }

        public ValueTask DisposeAsync()
        {
            // Disposal is synchronous, so the async form just runs it and returns an already
            // completed task.
            Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
