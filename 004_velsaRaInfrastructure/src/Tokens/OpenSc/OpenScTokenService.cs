/*
 * Reads and changes eID tokens through the PKCS#11 module at the bundle's ModulePath, and uses a
 * direct PC/SC card channel to read PIN/PUK counters and to unblock a PIN with the PUK. Each async
 * operation goes through Run, which checks IsAvailable, waits on the bundle's Gate and runs the
 * body on a thread-pool thread. Every library load, session and card channel is opened and
 * disposed within that one gated call. The service keeps no state between calls:
 * PrepareIssuanceKeysAsync returns a plan with its key set, CsrAsync and SignTestAsync take a key
 * id, and CompleteIssuanceAsync or CancelIssuanceAsync take the key set back from the caller.
 * Tokens are matched across calls by their trimmed serial number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Infrastructure.Tokens.Pkcs11;
using Microsoft.Extensions.Logging;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Err = velsaRa.Application.Abstractions.EidTokenError;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>
/// eID token facts and actions through OpenSC's PKCS#11 module and the bundle's
/// <c>pkcs15-init</c> enrolment: PIN/PUK counters read over PC/SC, the rewrite of non-ASCII
/// token labels, and the tokens of vendor modules for cards OpenSC does not bind. All PKCS#11
/// work runs off the calling thread behind a shared gate; PKCS#11 failures are mapped to
/// <see cref="EidTokenException"/>.
/// </summary>
public sealed class OpenScTokenService : IEidTokenService
{
    /// <summary>
    /// Supplies the module path, the Gate semaphore, the config export done before each load, and
    /// the pkcs15-init and label helpers.
    /// </summary>
    private readonly OpenScBundle _bundle;
    private readonly ILogger<OpenScTokenService> _logger;
    /// <summary>
    /// When null, snapshots never contain vendor tokens.
    /// </summary>
    private readonly TokenModuleProviders? _modules;
    /// <summary>
    /// Created once and reused for every library load this service makes.
    /// </summary>
    private readonly Pkcs11InteropFactories _factories = new();

    public OpenScTokenService(OpenScBundle bundle, ILogger<OpenScTokenService> logger, TokenModuleProviders? modules = null)
    {
        _bundle = bundle;
        _logger = logger;
        _modules = modules;
    }

    /// <summary>
    /// Run checks this before taking the gate, so an incomplete bundle fails with NotBundled
    /// without waiting.
    /// </summary>
    public bool IsAvailable => _bundle.IsComplete;
    public string ModulePath => _bundle.ModulePath;

    /// <summary>
    /// Retry counters are added after SnapshotCore, so only OpenSC tokens get counters; both steps
    /// run inside the same gated call.
    /// </summary>
    public Task<EidTokenSnapshot> SnapshotAsync(CancellationToken ct = default)
        => Run(() => WithRetries(SnapshotCore()), ct);

    /// <summary>
    /// Adds the tokens of the installed vendor modules when OpenSC sees cards it does not bind;
    /// vendor tokens are only read, never changed.
    /// </summary>
    private EidTokenSnapshot SnapshotCore()
    {
        // With zero unbound cards the OpenSC snapshot is returned unchanged and no vendor module
        // is touched.
        var openSc = OpenScSnapshot();
        return openSc.UnboundCards.Count == 0 ? openSc : openSc.WithVendorTokens(VendorTokens());
    }

    private List<EidVendorToken> VendorTokens()
    {
        var vendors = new List<EidVendorToken>();
        if (_modules is null)
        {
            return vendors;
        }

        // A provider without a module path is skipped, and so is any provider whose module file
        // name starts with "opensc" in any letter case. This keeps the OpenSC module out of the
        // vendor list.
        foreach (var provider in _modules.All.OfType<Pkcs11TokenProvider>())
        {
            var path = provider.ModulePath;
            if (path is null || Path.GetFileName(path).StartsWith("opensc", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The provider's async calls are waited on synchronously; this code already runs
            // inside Run's Task.Run body.
            try
            {
                provider.RefreshAsync().GetAwaiter().GetResult();
                if (!provider.IsAvailable)
                {
                    continue;
                }

                var tokens = provider.ListTokensAsync().GetAwaiter().GetResult();
                if (tokens.IsFailure)
                {
                    continue;
                }

                foreach (var token in tokens.Value)
                {
                    // Certificates are read only when the SO PIN flag marks the token initialised;
                    // any other token gets an empty certificate list.
                    var initialized = token.Capabilities.SoPinInitialized;
                    vendors.Add(new EidVendorToken(
                        token.SlotDescription,
                        token.Label,
                        token.Manufacturer,
                        token.Model,
                        token.SerialNumber,
                        initialized,
                        initialized ? VendorCertificates(provider, token.Id) : []));
                }
            }
            catch (Exception ex) when (ex is Pkcs11Exception or DllNotFoundException or BadImageFormatException or InvalidOperationException)
            {
                // Only these four exception types are caught for each provider, so one failing
                // module still lets later modules be read. The log records only the exception type
                // name. Any other exception leaves the whole snapshot.
                _logger.LogInformation("Vendor module {Module} not read: {Error}", Path.GetFileName(path), ex.GetType().Name);
            }
        }

        return vendors;
    }

    /// <summary>
    /// The readable certificates of a vendor token, read through the vendor module itself.
    /// </summary>
    private static List<byte[]> VendorCertificates(Pkcs11TokenProvider provider, string tokenId)
    {
        // If the session cannot be opened, or objects cannot be listed, an empty list is returned.
        // A certificate that fails to read, or reads as zero bytes, is skipped on its own.
        var certificates = new List<byte[]>();
        var session = provider.OpenSessionAsync(tokenId).GetAwaiter().GetResult();
        if (session.IsFailure)
        {
            return certificates;
        }

        // The session is disposed on every exit, including the early return when listing fails.
        using (session.Value)
        {
            var objects = session.Value.ListObjectsAsync().GetAwaiter().GetResult();
            if (objects.IsFailure)
            {
                return certificates;
            }

            foreach (var certificate in objects.Value.Where(o => o.Kind == TokenObjectKind.Certificate))
            {
                var der = session.Value.ReadCertificateAsync(certificate.Id).GetAwaiter().GetResult();
                if (der.IsSuccess && der.Value.Length > 0)
                {
                    certificates.Add(der.Value);
                }
            }

            return certificates;
        }
    }

    /// <summary>
    /// Read-only PC/SC pass after the OpenSC view, per initialised token with a native reader;
    /// an unreadable counter leaves only that entry absent.
    /// </summary>
    private EidTokenSnapshot WithRetries(EidTokenSnapshot snapshot)
    {
        // Keyed by serial with ordinal comparison. The returned snapshot's Retries is this
        // dictionary, so any earlier value is replaced, and a token whose counters could not be
        // read has no entry.
        var retries = new Dictionary<string, EidPinRetries>(StringComparer.Ordinal);
        foreach (var token in snapshot.Tokens.Where(t => t.IsInitialized))
        {
            // Initialised tokens without a native reader are skipped and get no counters.
            var readerName = snapshot.NativeReader(token);
            if (readerName is null)
            {
                continue;
            }

            try
            {
                // Passes resetOnClose: false here, unlike UnblockPinAsync, which passes true.
                using var channel = PcscCardChannel.Open(readerName, resetOnClose: false);
                var counters = new Epass2003Driver(channel).Retries();
                retries[token.Serial] = new EidPinRetries(counters.pin, counters.puk);
            }
            catch (Exception ex) when (ex is EidTokenException or System.Security.Cryptography.CryptographicException or DllNotFoundException)
            {
                // For an EidTokenException the log records its Error code; for the other caught
                // types it records only the type name.
                _logger.LogInformation("Token retry counters not read: {Error}", ex is EidTokenException cardEx ? cardEx.Error : (object)ex.GetType().Name);
            }
        }

        return snapshot with { Retries = retries };
    }

    private EidTokenSnapshot OpenScSnapshot()
    {
        // Uninitialised tokens appear in tokens but get no entry in objects. An initialised token
        // whose session fails maps to an empty array, so an empty entry does not show that the
        // token has no objects.
        var tokens = new List<EidTokenInfo>();
        var objects = new Dictionary<string, IReadOnlyList<EidTokenObject>>(StringComparer.Ordinal);
        // Loads with provisioning: false. The library is disposed at the end of this block, before
        // PcscCards.List runs.
        using (var lib = Load(provisioning: false))
        {
            foreach (var slot in lib.GetSlotList(SlotsType.WithTokenPresent))
            {
                EidTokenInfo info;
                try
                {
                    // A slot whose token info throws is left out of the snapshot entirely.
                    info = Info(slot);
                }
                catch (Pkcs11Exception)
                {
                    continue;
                }

                tokens.Add(info);
                if (!info.IsInitialized)
                {
                    continue;
                }

                try
                {
                    // A read-only session without login, so the list holds only the objects the
                    // module exposes without a PIN.
                    using var session = slot.OpenSession(SessionType.ReadOnly);
                    objects[info.Serial] = Objects(session);
                }
                catch (Pkcs11Exception ex)
                {
                    _logger.LogInformation("Token objects not read: {Rv}", ex.RV);
                    objects[info.Serial] = Array.Empty<EidTokenObject>();
                }
            }
        }

        return new EidTokenSnapshot(tokens, objects, PcscCards.List());
    }

    private static EidTokenInfo Info(ISlot slot)
    {
        // A failure in GetTokenInfo propagates to the caller. A failure in GetSlotInfo only leaves
        // the description null.
        var tokenInfo = slot.GetTokenInfo();
        string? description = null;
        try
        {
            description = slot.GetSlotInfo().SlotDescription?.Trim(' ', '\0');
        }
        catch (Pkcs11Exception)
        {
        }

        // PKCS#11 text fields are fixed-length and padded, so they are trimmed of spaces and NULs;
        // "eID    " becomes "eID". Min and max PIN lengths are capped at 255 before the int cast,
        // so a reported 4294967295 becomes 255. An empty slot description becomes null.
        return new EidTokenInfo(
            (tokenInfo.Label ?? string.Empty).Trim(' ', '\0'),
            (tokenInfo.ManufacturerId ?? string.Empty).Trim(' ', '\0'),
            (tokenInfo.Model ?? string.Empty).Trim(' ', '\0'),
            (tokenInfo.SerialNumber ?? string.Empty).Trim(' ', '\0'),
            tokenInfo.TokenFlags?.Flags ?? 0,
            (int)Math.Min(tokenInfo.MinPinLen, 0xFF),
            (int)Math.Min(tokenInfo.MaxPinLen, 0xFF),
            string.IsNullOrEmpty(description) ? null : description);
    }

    public Task InitializeAsync(string? serial, string? reader, string label, string pin, string puk, CancellationToken ct = default)
        => Run(() =>
        {
            // The decision uses the full snapshot, which includes vendor tokens but not retry
            // counters.
            var snap = SnapshotCore();
            string? enrolReader;
            if (serial is not null)
            {
                // Serials are compared exactly, as trimmed by Info; an unknown serial fails before
                // anything is written.
                var token = snap.Tokens.FirstOrDefault(t => t.Serial == serial)
                    ?? throw new EidTokenException(Err.TokenNotFound);
                // The enrolment reader is passed only when more than one card or token
                // could be hit; with one card and one token pkcs15-init is left to pick it. A
                // token whose reader cannot be named fails rather than risk formatting another
                // card.
                enrolReader = snap.Cards.Count <= 1 && snap.Tokens.Count == 1 ? null : snap.ReaderName(token) ?? throw new EidTokenException(Err.ReaderMismatch);
            }
            else
            {
                // Without a serial, the reader must exactly match the reader name of a blank card.
                // A null reader always fails with ReaderMismatch.
                if (reader is null || !snap.BlankCards.Any(c => c.ReaderName == reader))
                {
                    throw new EidTokenException(Err.ReaderMismatch);
                }

                // With one card present in total, null is passed and pkcs15-init picks the card;
                // with two cards, the named reader is passed.
                enrolReader = snap.Cards.Count == 1 ? null : reader;
            }

            // If enrolment throws, the label rewrite does not run.
            _bundle.InitializeToken(label, pin, puk, enrolReader);
            _logger.LogInformation("Token initialised (pkcs15-init)");
            RewriteNonAsciiLabel(serial, reader, label, pin);
            // The value only satisfies Run's generic body; the Task-returning signature does not
            // expose it.
            return true;
        }, ct);

    /// <summary>
    /// A label with non-ASCII characters is written again after enrolment, on the token found by
    /// serial, by reader or as the only token present; an unidentified token is logged as a warning.
    /// </summary>
    private void RewriteNonAsciiLabel(string? serial, string? reader, string label, string pin)
    {
        // A label whose characters are all below 128 needs no rewrite; "Card" returns here, while
        // "Café" goes on.
        if (label.All(c => c < 128))
        {
            return;
        }

        // Takes a fresh OpenSC-only snapshot after enrolment. The lookup tries the serial, then
        // the reader name, then a lone token; each fallback is used only when the earlier lookup
        // gave null.
        var snap = OpenScSnapshot();
        var token = serial is not null ? snap.Tokens.FirstOrDefault(t => t.Serial == serial) : null;
        token ??= reader is not null ? snap.Tokens.FirstOrDefault(t => snap.ReaderName(t) == reader) : null;
        token ??= snap.Tokens.Count == 1 ? snap.Tokens[0] : null;

        if (token is null)
        {
            _logger.LogWarning("Token label not rewritten after format (token not identified)");
            return;
        }

        // Runs inside the same Run call as the enrolment. A failure here is only logged by
        // WriteLabel.
        WriteLabel(token.Serial, label, pin);
    }

    public Task<EidKeyPlan> PrepareIssuanceKeysAsync(string serial, string pin, CancellationToken ct = default)
        => Run(() => WithSession(serial, readWrite: true, pin, provisioning: true, session =>
        {
            // The plan is built from the objects the logged-in session sees. Only roles listed in
            // plan.Generate get new keys, and they are generated in the order of
            // EidKeyPolicy.Roles.
            var plan = EidKeyPolicy.Plan(Objects(session));
            foreach (var role in EidKeyPolicy.Roles.Where(plan.Generate.Contains))
            {
                // Only the Sign role asks for always-authenticate, so every signature with that
                // key needs the PIN again.
                GenerateEcKeyPair(session, EidKeyPolicy.Label(role, plan.IsStaged), plan.Keys.Id(role), role == EidKeyRole.Sign);
            }

            _logger.LogInformation("Issuance keys ready (generated {Count}, renewal {Renewal})", plan.Generate.Count, plan.Renewal);
            return plan;
        }), ct);

    /// <summary>
    /// Uses a read-only session with login. The PIN is passed on to SignDigest in case the key
    /// requires authentication for each signature.
    /// </summary>
    public Task<byte[]> CsrAsync(string serial, string pin, byte[] keyId, CancellationToken ct = default)
        => Run(() => WithSession(serial, readWrite: false, pin, provisioning: false, session =>
            EidCsr.BuildP256(
                EcPoint(session, keyId),
                digest => SignDigest(session, keyId, digest, pin))), ct);

    public Task<bool> CompleteIssuanceAsync(
        string serial, string pin, EidKeySet keys, byte[] authCertificate, byte[] signCertificate, string? tokenLabel, CancellationToken ct = default)
        => Run(() =>
        {
            // The certificates are written first, then the session and library are released. The
            // label is then written through the bundle helper, and its outcome never changes the
            // returned value.
            var finished = WithSession(serial, readWrite: true, pin, provisioning: true, session =>
                WriteCertificates(session, keys, authCertificate, signCertificate));
            if (tokenLabel is not null)
            {
                WriteLabel(serial, tokenLabel, pin);
            }

            return finished;
        }, ct);

    /// <summary>
    /// Writes the fitted label through the bundle's helper. Best effort: the certificates are
    /// kept and a failure is logged as a warning.
    /// </summary>
    private void WriteLabel(string serial, string label, string pin)
    {
        // If TokenLabel.Fit yields an empty label, nothing is written and nothing is logged.
        var fitted = TokenLabel.Fit(label);
        if (fitted.Length == 0)
        {
            return;
        }

        try
        {
            _bundle.WriteLabel(serial, fitted, pin);
            _logger.LogInformation("Token label written");
        }
        catch (EidTokenException ex)
        {
            // ToolFailed carries the helper's exit code; any other EidTokenException is
            // taken as the helper missing.
            var reason = ex.Error == Err.ToolFailed
                ? $"exit {ex.ExitCode}"
                : "helper missing";
            _logger.LogWarning("Token label not written ({Reason}); certificates kept", reason);
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or IOException)
        {
            // These exception types are logged with no detail; any other exception propagates to
            // the caller.
            _logger.LogWarning("Token label not written (error); certificates kept");
        }
    }

    private bool WriteCertificates(ISession s, EidKeySet keys, byte[] auth, byte[] sign)
    {
        // Both certificates are checked before any write, so a mismatch on the sign certificate
        // leaves the token unchanged. A certificate whose public point cannot be extracted counts
        // as a mismatch. EcPoint throws if the role's public key is absent.
        foreach (var (role, der) in new[] { (EidKeyRole.Auth, auth), (EidKeyRole.Sign, sign) })
        {
            var point = EcP256.PublicPoint(der);
            if (point is null || !point.AsSpan().SequenceEqual(EcPoint(s, keys.Id(role))))
            {
                throw new EidTokenException(Err.CertificateKeyMismatch);
            }
        }

        // Value equality with EidKeyPolicy.Staged picks the staged labels for the certificates and
        // triggers the rename step below.
        var staged = keys.Equals(EidKeyPolicy.Staged);
        foreach (var (role, der) in new[] { (EidKeyRole.Auth, auth), (EidKeyRole.Sign, sign) })
        {
            WriteCertificate(s, der, EidKeyPolicy.Label(role, staged), keys.Id(role));
        }

        // After the new certificates are written, every object with an obsolete id is destroyed,
        // whatever its class.
        foreach (var id in EidKeyPolicy.ObsoleteIds(keys))
        {
            foreach (var cert in s.FindAllObjects(
                [s.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id)]))
            {
                s.DestroyObject(cert);
            }
        }

        // A non-staged key set is already under the primary ids, so it needs no rename.
        if (!staged)
        {
            return true;
        }

        try
        {
            // The search matches on id alone, so the certificates just written are renamed along
            // with the keys. A PKCS#11 failure returns false instead of throwing, and objects
            // renamed before the failure keep their new id and label.
            foreach (var role in EidKeyPolicy.Roles)
            {
                foreach (var key in s.FindAllObjects(
                    [s.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, keys.Id(role))]))
                {
                    s.SetAttributeValue(key,
                    [
                        s.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, EidKeyPolicy.Primary.Id(role)),
                        s.Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, EidKeyPolicy.Label(role, staged: false))
                    ]);
                }
            }

            return true;
        }
        catch (Pkcs11Exception ex)
        {
            _logger.LogInformation("Staged eID keys not renamed: {Rv}", ex.RV);
            return false;
        }
    }

    public Task CancelIssuanceAsync(string serial, string pin, EidKeySet keys, CancellationToken ct = default)
        => Run(() => WithSession(serial, readWrite: true, pin, provisioning: true, session =>
        {
            // An id that already has a certificate keeps all its objects. Only ids without a
            // certificate have every object destroyed, so cancelling after completion removes
            // nothing.
            foreach (var id in keys.Ids)
            {
                if (session.FindAllObjects(
                    [session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE), session.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id)]).Count > 0)
                {
                    continue;
                }

                foreach (var key in session.FindAllObjects(
                    [session.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id)]))
                {
                    session.DestroyObject(key);
                }
            }

            return true;
        }), ct);

    public Task<bool> SignTestAsync(string serial, string pin, byte[] keyId, CancellationToken ct = default)
        => Run(() => WithSession(serial, readWrite: false, pin, provisioning: false, session =>
        {
            // Signs 32 random bytes as the digest. The result is whatever EcP256.Verify reports
            // for the token's public point, so a bad signature gives false rather than an
            // exception.
            var digest = RandomNumberGenerator.GetBytes(32);
            var signature = SignDigest(session, keyId, digest, pin);
            return EcP256.Verify(EcPoint(session, keyId), digest, signature);
        }), ct);

    public Task ChangePinAsync(string serial, string oldPin, string newPin, CancellationToken ct = default)
        => Run(() => WithSession(serial, readWrite: true, oldPin, provisioning: false, session =>
        {
            // Both PINs are sent as their UTF-8 bytes. The session is already logged in with the
            // old PIN.
            session.SetPin(Encoding.UTF8.GetBytes(oldPin), Encoding.UTF8.GetBytes(newPin));
            return true;
        }), ct);

    public Task UnblockPinAsync(string serial, string puk, string newPin, CancellationToken ct = default)
        => Run(() =>
        {
            // No PKCS#11 session is used for the unblock. The token is found in an OpenSC
            // snapshot, and its native reader opens a card channel that resets on close. An
            // unknown serial gives TokenNotFound, and a token without a native reader gives
            // NativeReaderMissing.
            var snap = OpenScSnapshot();
            var token = snap.Tokens.FirstOrDefault(t => t.Serial == serial)
                ?? throw new EidTokenException(Err.TokenNotFound);
            var readerName = snap.NativeReader(token)
                ?? throw new EidTokenException(Err.NativeReaderMissing);

            using var channel = PcscCardChannel.Open(readerName, resetOnClose: true);
            new Epass2003Driver(channel).UnblockUserPin(puk, newPin);
            _logger.LogInformation("PIN unblocked with PUK");
            return true;
        }, ct);

    /// <summary>
    /// The cancellation token only affects the wait for the gate; the body itself runs to
    /// completion. Only Pkcs11Exception is mapped, and every other exception passes through
    /// unchanged.
    /// </summary>
    private async Task<T> Run<T>(Func<T> body, CancellationToken ct)
    {
        if (!IsAvailable)
        {
            throw new EidTokenException(Err.NotBundled);
        }

        // The wait is outside the try, so a cancelled wait never reaches the Release in finally;
        // the gate is released only after it was acquired.
        await _bundle.Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            return await Task.Run(() =>
            {
                try
                {
                    return body();
                }
                catch (Pkcs11Exception ex)
                {
                    throw Map(ex);
                }
            }).ConfigureAwait(false);
        }
        finally
        {
            _bundle.Gate.Release();
        }
    }

    /// <summary>
    /// PIN errors get their own codes; everything else becomes Pkcs11 with the method and
    /// return value.
    /// </summary>
    private static EidTokenException Map(Pkcs11Exception ex)
        => ex.RV switch
        {
            CKR.CKR_PIN_INCORRECT => new EidTokenException(Err.PinIncorrect, rv: (ulong)ex.RV, innerException: ex),
            CKR.CKR_PIN_LOCKED => new EidTokenException(Err.PinLocked, rv: (ulong)ex.RV, innerException: ex),
            CKR.CKR_PIN_LEN_RANGE => new EidTokenException(Err.PinLengthInvalid, rv: (ulong)ex.RV, innerException: ex),
            _ => new EidTokenException(Err.Pkcs11, $"{ex.Method}: {ex.RV}", (ulong)ex.RV, innerException: ex)
        };

    private IPkcs11Library Load(bool provisioning)
    {
        // The bundle's config for the chosen mode is exported before each load, so every load
        // picks up the mode of its own call. The caller disposes the returned library.
        _bundle.ExportConfigToProcess(provisioning);
        return _factories.Pkcs11LibraryFactory.LoadPkcs11Library(_factories, _bundle.ModulePath, AppType.MultiThreaded);
    }

    private T WithSession<T>(string serial, bool readWrite, string? pin, bool provisioning, Func<ISession, T> body)
    {
        using var lib = Load(provisioning);
        using var session = SelectSlot(lib, serial).OpenSession(readWrite ? SessionType.ReadWrite : SessionType.ReadOnly);
        if (pin is not null)
        {
            // If login throws, the body never runs and Logout is not tried; the using declarations
            // still dispose the session and the library.
            session.Login(CKU.CKU_USER, pin);
        }

        try
        {
            return body(session);
        }
        finally
        {
            // Logout failures are swallowed so they cannot replace the body's result or its
            // exception.
            if (pin is not null)
            {
                try
                {
                    session.Logout();
                }
                catch (Pkcs11Exception)
                {
                }
            }
        }
    }

    private static ISlot SelectSlot(IPkcs11Library lib, string serial)
    {
        foreach (var slot in lib.GetSlotList(SlotsType.WithTokenPresent))
        {
            try
            {
                // The serial is trimmed the same way as in Info, so serials from a snapshot match
                // here. The first matching slot wins, and slots whose token info throws are
                // skipped.
                if ((slot.GetTokenInfo().SerialNumber ?? string.Empty).Trim(' ', '\0') == serial)
                {
                    return slot;
                }
            }
            catch (Pkcs11Exception)
            {
            }
        }

        throw new EidTokenException(Err.TokenNotFound);
    }

    private List<EidTokenObject> Objects(ISession s)
    {
        var result = new List<EidTokenObject>();
        // An empty template matches every object visible in the session.
        foreach (var handle in s.FindAllObjects(new List<IObjectAttribute>()))
        {
            var attributes = s.GetAttributeValue(handle, [CKA.CKA_CLASS, CKA.CKA_ID, CKA.CKA_LABEL]);
            // An unreadable class becomes ulong.MaxValue, which maps to Other.
            var classValue = attributes[0].CannotBeRead ? ulong.MaxValue : attributes[0].GetValueAsUlong();
            var kind = classValue switch
            {
                (ulong)CKO.CKO_CERTIFICATE => EidObjectKind.Certificate,
                (ulong)CKO.CKO_PRIVATE_KEY => EidObjectKind.PrivateKey,
                (ulong)CKO.CKO_PUBLIC_KEY => EidObjectKind.PublicKey,
                _ => EidObjectKind.Other
            };

            // An unreadable ID gives an empty array and an unreadable label gives an empty string.
            // Readable labels are decoded as UTF-8.
            var keyId = attributes[1].CannotBeRead ? Array.Empty<byte>() : attributes[1].GetValueAsByteArray() ?? Array.Empty<byte>();
            var label = attributes[2].CannotBeRead ? string.Empty : Encoding.UTF8.GetString(attributes[2].GetValueAsByteArray() ?? Array.Empty<byte>());
            string keyType = string.Empty;
            byte[]? ecPoint = null;
            if (kind is EidObjectKind.PrivateKey or EidObjectKind.PublicKey)
            {
                var keyTypeAttribute = s.GetAttributeValue(handle, [CKA.CKA_KEY_TYPE])[0];
                if (!keyTypeAttribute.CannotBeRead)
                {
                    var keyTypeValue = keyTypeAttribute.GetValueAsUlong();
                    // The key type is read only for private and public keys; values other than EC
                    // or RSA leave it empty.
                    keyType = keyTypeValue == (ulong)CKK.CKK_EC ? "EC" : keyTypeValue == (ulong)CKK.CKK_RSA ? "RSA" : string.Empty;
                }
            }

            if (kind == EidObjectKind.Certificate)
            {
                // For certificates, the last field holds the raw CKA_VALUE bytes; it is null if
                // they are unreadable.
                var value = s.GetAttributeValue(handle, [CKA.CKA_VALUE])[0];
                ecPoint = value.CannotBeRead ? null : value.GetValueAsByteArray();
            }

            if (kind == EidObjectKind.PublicKey && keyType == "EC")
            {
                var ec = s.GetAttributeValue(handle, [CKA.CKA_EC_POINT])[0];
                // Only EC public keys get a point, unwrapped by EcP256.UnwrapEcPoint; private keys
                // and RSA keys keep null.
                ecPoint = ec.CannotBeRead ? null : EcP256.UnwrapEcPoint(ec.GetValueAsByteArray() ?? Array.Empty<byte>());
            }

            result.Add(new EidTokenObject(kind, keyId, label, keyType, ecPoint));
        }

        return result;
    }

    private byte[] EcPoint(ISession s, byte[] keyId)
    {
        // Uses the first public key with this id. A missing key or an unreadable point throws an
        // EidTokenException, which Run does not remap.
        var key = s.FindAllObjects(
            [s.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY),
             s.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, keyId)]).FirstOrDefault()
            ?? throw new EidTokenException(Err.Pkcs11, "public key not found");
        var point = s.GetAttributeValue(key, [CKA.CKA_EC_POINT])[0];
        return point.CannotBeRead
            ? throw new EidTokenException(Err.Pkcs11, "EC point not readable")
            : EcP256.UnwrapEcPoint(point.GetValueAsByteArray() ?? Array.Empty<byte>());
    }

    private byte[] SignDigest(ISession s, byte[] keyId, byte[] digest, string pin)
    {
        var key = s.FindAllObjects(
            [s.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
             s.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, keyId)]).FirstOrDefault()
            ?? throw new EidTokenException(Err.Pkcs11, "private key not found");
        // An unreadable CKA_ALWAYS_AUTHENTICATE counts as false. When it is true, the Sign
        // overload that takes the PIN is used for that one operation.
        var alwaysAuthenticate = s
            .GetAttributeValue(key, [CKA.CKA_ALWAYS_AUTHENTICATE])[0] is { CannotBeRead: false } attribute && attribute.GetValueAsBool();
        var mechanism = s.Factories.MechanismFactory.Create(CKM.CKM_ECDSA);
        return alwaysAuthenticate ? s.Sign(mechanism, key, pin, digest) : s.Sign(mechanism, key, digest);
    }

    /// <summary>
    /// EC P-256 key-pair template: the private key signs, stays sensitive and is never
    /// extractable; the signature key authenticates on every operation.
    /// </summary>
    private static void GenerateEcKeyPair(ISession s, string label, byte[] keyId, bool alwaysAuthenticate)
    {
        var f = s.Factories.ObjectAttributeFactory;
        // p256oid goes unchanged into CKA_EC_PARAMS of the public template; the private template
        // carries no curve parameters.
        byte[] p256oid = [0x06, 0x08, 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x03, 0x01, 0x07];
        var publicTemplate = new List<IObjectAttribute>
        {
            f.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY),
            f.Create(CKA.CKA_KEY_TYPE, CKK.CKK_EC),
            f.Create(CKA.CKA_TOKEN, true),
            f.Create(CKA.CKA_PRIVATE, false),
            f.Create(CKA.CKA_VERIFY, true),
            f.Create(CKA.CKA_EC_PARAMS, p256oid),
            f.Create(CKA.CKA_LABEL, label),
            f.Create(CKA.CKA_ID, keyId)
        };
        var privateTemplate = new List<IObjectAttribute>
        {
            f.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
            f.Create(CKA.CKA_KEY_TYPE, CKK.CKK_EC),
            f.Create(CKA.CKA_TOKEN, true),
            f.Create(CKA.CKA_PRIVATE, true),
            f.Create(CKA.CKA_SENSITIVE, true),
            f.Create(CKA.CKA_EXTRACTABLE, false),
            f.Create(CKA.CKA_SIGN, true)
        };
        // Added before the label and ID, and only for keys that PrepareIssuanceKeysAsync generates
        // for the Sign role.
        if (alwaysAuthenticate)
        {
            privateTemplate.Add(f.Create(CKA.CKA_ALWAYS_AUTHENTICATE, true));
        }

        privateTemplate.Add(f.Create(CKA.CKA_LABEL, label));
        privateTemplate.Add(f.Create(CKA.CKA_ID, keyId));

        // The generated handles are discarded; later steps find the keys again by CKA_ID.
        s.GenerateKeyPair(s.Factories.MechanismFactory.Create(CKM.CKM_EC_KEY_PAIR_GEN), publicTemplate, privateTemplate, out _, out _);
    }

    private static void WriteCertificate(ISession s, byte[] der, string label, byte[] keyId)
    {
        var f = s.Factories.ObjectAttributeFactory;
        // The certificate is stored as a public object under the key pair's id. WriteCertificates
        // and CancelIssuanceAsync pair certificates with keys by that shared id.
        s.CreateObject(
        [
            f.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
            f.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
            f.Create(CKA.CKA_TOKEN, true),
            f.Create(CKA.CKA_PRIVATE, false),
            f.Create(CKA.CKA_VALUE, der),
            f.Create(CKA.CKA_LABEL, label),
            f.Create(CKA.CKA_ID, keyId)
        ]);
    }
}
