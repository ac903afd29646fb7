/*
 * Talks to one PKCS#11 module through Pkcs11Interop and exposes its slots as tokens. The module is
 * loaded lazily by Library under _gate. Every public operation goes through Run, which takes the
 * loaded library under the lock, runs the PKCS#11 work on a thread-pool thread and turns a
 * Pkcs11Exception into an ApiError through Map. A failed load is remembered in _failed, so later
 * calls fail fast until RefreshAsync clears both the library and the flag. Security-officer
 * operations share AsSecurityOfficer, which wraps their work in an SO login and logout.
 */
using System.Text;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Configuration;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;
using Microsoft.Extensions.Logging;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;

namespace velsaRa.Infrastructure.Tokens.Pkcs11;

/// <summary>
/// A token provider over one PKCS#11 module (Pkcs11Interop). The module is loaded on first use and
/// kept until <see cref="RefreshAsync"/> or <see cref="Dispose"/>; token ids are the slot ids.
/// PKCS#11 failures come back as <see cref="ApiError"/>s with the codes TokenMessages knows.
/// </summary>
public sealed class Pkcs11TokenProvider : ICryptoTokenProvider, IDisposable
{
    /// <summary>File names of the vendor modules looked for in the system folder.</summary>
    private static readonly string[] VendorModules = ["eps2003csp11.dll", "eps2003csp11v2.dll", "HyperPKI_PKCS11.dll"];

    private readonly ILogger<Pkcs11TokenProvider> _logger;
    private readonly bool _bundledOnly;
    private readonly Pkcs11InteropFactories _factories = new();
    /// <summary>
    /// _gate guards _library and _failed; Library must only be called while holding it, as
    /// IsAvailable and Run do.
    /// </summary>
    private readonly object _gate = new();
    private IPkcs11Library? _library;
    /// <summary>
    /// Makes a failed load sticky: Library returns null without retrying until RefreshAsync resets
    /// this flag.
    /// </summary>
    private bool _failed;

    /// <param name="bundledOnly">The module is the application's bundled copy: it is loaded from its full path only, never searched for by name.</param>
    public Pkcs11TokenProvider(string modulePath, ILogger<Pkcs11TokenProvider> logger, bool bundledOnly = false)
    {
        ModulePath = modulePath;
        _logger = logger;
        _bundledOnly = bundledOnly;
    }

    public string? ModulePath { get; }
    /// <summary>
    /// Built from the module's file name, so a module at any folder named eps2003csp11.dll gets the
    /// id pkcs11:eps2003csp11; two modules with the same file name in different folders get the
    /// same id, and TokenRegistry picks the first of them.
    /// </summary>
    public string Id => "pkcs11:" + Path.GetFileNameWithoutExtension(ModulePath);
    public string DisplayName => $"PKCS#11 ({Path.GetFileName(ModulePath)})";
    public TokenBackend Backend => TokenBackend.Pkcs11;

    /// <summary>True once the module loads; a module that failed stays unavailable until <see cref="RefreshAsync"/>.</summary>
    public bool IsAvailable
    {
        get
        {
            // Reading this property loads the module if it is not loaded yet, so the first check
            // can be slow and may set _failed.
            lock (_gate) return !_failed && Library() is not null;
        }
    }

    /// <summary>
    /// The configured modules (as the administrator chose them) followed by the installed vendor
    /// modules of the system folder whose publisher <see cref="Pkcs11ModuleTrust"/> accepts.
    /// </summary>
    public static IEnumerable<string> ResolveAllModulePaths(TokenOptions options)
    {
        // The method is an iterator, so this check runs on the first MoveNext rather than when the
        // method is called.
        ArgumentNullException.ThrowIfNull(options);
        // Configured entries come first in their given order; blank ones are skipped, and each is
        // trimmed and has environment variables such as %ProgramFiles% expanded. Duplicates are
        // not removed, so a configured path equal to a vendor path is yielded twice.
        foreach (var path in options.ModulePaths.Where(p => !string.IsNullOrWhiteSpace(p)))
        {
            yield return Environment.ExpandEnvironmentVariables(path.Trim());
        }

        var system = Environment.SystemDirectory;
        if (string.IsNullOrEmpty(system)) yield break;
        foreach (var name in VendorModules)
        {
            var path = Path.Combine(system, name);
            // A vendor module is yielded only when Pkcs11ModuleTrust accepts the file at that
            // path; a file it rejects is left out silently.
            if (Pkcs11ModuleTrust.IsTrustedModule(path)) yield return path;
        }
    }

    /// <summary>Unloads the module so the next call loads it again and sees readers plugged in since.</summary>
    public Task RefreshAsync(CancellationToken ct = default)
    {
        lock (_gate)
        {
            // Disposing the library releases the module; with _failed cleared as well, the next
            // call through Library tries the load again.
            _library?.Dispose();
            _library = null;
            _failed = false;
        }
        return Task.CompletedTask;
    }

    public Task<Result<IReadOnlyList<TokenInfo>>> ListTokensAsync(CancellationToken ct = default)
        => Run<IReadOnlyList<TokenInfo>>(lib => lib.GetSlotList(SlotsType.WithTokenPresent).Select(Info).ToList());

    public Task<Result<ITokenSession>> OpenSessionAsync(string tokenId, string? pin = null, CancellationToken ct = default)
        => Run<ITokenSession>(lib =>
        {
            var slot = Slot(lib, tokenId);
            // The session is opened read-write; without a PIN it stays unauthenticated, which is
            // how callers read objects such as certificates before any login.
            var session = slot.OpenSession(SessionType.ReadWrite);
            var opened = new Pkcs11Session(session, Info(slot));
            if (pin is not null)
            {
                try
                {
                    opened.Login(pin);
                }
                catch
                {
                    // A failed login, for example a wrong PIN that Map turns into pin_incorrect,
                    // disposes the session before rethrowing, so no open session outlives the
                    // failed call.
                    opened.Dispose();
                    throw;
                }
            }
            return opened;
        });

    public Task<Result> InitializeTokenAsync(string tokenId, string soPin, string label, string newUserPin, CancellationToken ct = default)
        => RunPlain(lib =>
        {
            var slot = Slot(lib, tokenId);
            // InitToken takes the SO PIN and the new label; the SO login that follows uses the
            // same PIN to set the first user PIN.
            slot.InitToken(soPin, label);
            AsSecurityOfficer(slot, soPin, s => s.InitPin(newUserPin));
        });

    /// <summary>
    /// Unlocking is InitPin inside an SO session, which sets a new user PIN without needing the old
    /// one.
    /// </summary>
    public Task<Result> UnlockUserPinAsync(string tokenId, string soPin, string newUserPin, CancellationToken ct = default)
        => RunPlain(lib => AsSecurityOfficer(Slot(lib, tokenId), soPin, s => s.InitPin(newUserPin)));

    /// <summary>
    /// SetPin inside the SO session changes the PIN of the logged-in user, which here is the
    /// security officer.
    /// </summary>
    public Task<Result> ChangeSoPinAsync(string tokenId, string oldSoPin, string newSoPin, CancellationToken ct = default)
        => RunPlain(lib => AsSecurityOfficer(Slot(lib, tokenId), oldSoPin, s => s.SetPin(oldSoPin, newSoPin)));

    /// <summary>PKCS#11 has no fingerprint enrolment; vendor tools do it.</summary>
    public Task<Result<BiometricEnrollOutcome>> EnrollFingerprintAsync(string tokenId, string userPin, CancellationToken ct = default)
        => Task.FromResult(Result<BiometricEnrollOutcome>.Failure(ApiError.BadRequest("not_implemented")));

    public void Dispose()
    {
        lock (_gate)
        {
            _library?.Dispose();
            _library = null;
        }
    }

    private static void AsSecurityOfficer(ISlot slot, string soPin, Action<ISession> body)
    {
        // The using disposes the session after the finally block has logged out; if Login throws,
        // no logout is attempted and the exception reaches Run.
        using var session = slot.OpenSession(SessionType.ReadWrite);
        session.Login(CKU.CKU_SO, soPin);
        try
        {
            body(session);
        }
        finally
        {
            session.Logout();
        }
    }

    private IPkcs11Library? Library()
    {
        // Returns the cached library or, after a failed attempt, null without trying again.
        if (_library is not null || _failed) return _library;
        // A missing path always fails; with bundledOnly the path must also be rooted and the file
        // must exist, so the loader never falls back to searching for the file name.
        if (ModulePath is null || (_bundledOnly && !(Path.IsPathRooted(ModulePath) && File.Exists(ModulePath))))
        {
            _failed = true;
            return null;
        }
        try
        {
            // MultiThreaded tells Pkcs11Interop the module will be used from several threads, as
            // Run bodies run on thread-pool threads.
            _library = _factories.Pkcs11LibraryFactory.LoadPkcs11Library(_factories, ModulePath, AppType.MultiThreaded);
        }
        catch (Exception ex) when (ex is Pkcs11Exception or DllNotFoundException or BadImageFormatException or UnmanagedException or EntryPointNotFoundException)
        {
            // Only these load-failure types are caught; the log records the file name and
            // exception type, and any other exception propagates out of Library.
            _logger.LogInformation("PKCS#11 module {Module} not loaded: {Error}", Path.GetFileName(ModulePath), ex.GetType().Name);
            _failed = true;
        }
        return _library;
    }

    private async Task<Result> RunPlain(Action<IPkcs11Library> body)
    {
        // The body is wrapped to return true so the generic Run can be reused; only the success or
        // the error of its result is kept.
        var done = await Run(lib => { body(lib); return true; }).ConfigureAwait(false);
        return done.IsSuccess ? Result.Success() : Result.Failure(done.Error);
    }

    private Task<Result<T>> Run<T>(Func<IPkcs11Library, T> body) => Task.Run(() =>
    {
        IPkcs11Library? lib;
        // The lock covers only getting the library; the body itself runs outside it.
        lock (_gate) lib = Library();
        // A module that did not load yields NotFound with code module_unavailable and the module
        // path.
        if (lib is null) return Result<T>.Failure(ApiError.NotFound("module_unavailable", ModulePath));
        try
        {
            return Result<T>.Success(body(lib));
        }
        catch (Pkcs11Exception ex)
        {
            // Only Pkcs11Exception is translated; any other exception faults the returned task.
            return Result<T>.Failure(Map(ex));
        }
    });

    /// <summary>The PKCS#11 return values the UI tells apart; the rest is a generic token error.</summary>
    internal static ApiError Map(Pkcs11Exception ex) => ex.RV switch
    {
        CKR.CKR_PIN_INCORRECT => ApiError.Unauthorized("pin_incorrect"),
        CKR.CKR_PIN_LOCKED => ApiError.Unauthorized("pin_locked"),
        CKR.CKR_USER_NOT_LOGGED_IN => ApiError.Unauthorized("not_logged_in"),
        CKR.CKR_PIN_LEN_RANGE or CKR.CKR_PIN_INVALID => ApiError.BadRequest("pin_invalid"),
        CKR.CKR_TOKEN_NOT_PRESENT or CKR.CKR_DEVICE_REMOVED or CKR.CKR_SLOT_ID_INVALID => ApiError.NotFound("token_not_found"),
        CKR.CKR_MECHANISM_INVALID or CKR.CKR_KEY_TYPE_INCONSISTENT => ApiError.BadRequest("mechanism_unsupported"),
        _ => ApiError.Internal("pkcs11_error", $"{ex.Method}: {ex.RV}"),
    };

    /// <summary>
    /// Matches tokenId against the decimal slot id among slots that currently hold a token; a
    /// missing or removed token throws CKR_TOKEN_NOT_PRESENT, which Map turns into token_not_found.
    /// </summary>
    private static ISlot Slot(IPkcs11Library lib, string tokenId)
        => lib.GetSlotList(SlotsType.WithTokenPresent).FirstOrDefault(s => s.SlotId.ToString() == tokenId)
           ?? throw new Pkcs11Exception("C_GetSlotList", CKR.CKR_TOKEN_NOT_PRESENT);

    /// <summary>
    /// Combines token info and slot info into one TokenInfo; the id is the slot id as a decimal
    /// string, the same form Slot matches against.
    /// </summary>
    private static TokenInfo Info(ISlot slot)
    {
        var tokenInfo = slot.GetTokenInfo();
        var flags = tokenInfo.TokenFlags;
        return new TokenInfo(
            slot.SlotId.ToString(),
            Trim(tokenInfo.Label),
            Trim(tokenInfo.ManufacturerId),
            Trim(tokenInfo.Model),
            Trim(tokenInfo.SerialNumber),
            Trim(slot.GetSlotInfo().SlotDescription),
            new TokenCapabilities(flags.TokenInitialized));
    }

    /// <summary>
    /// PKCS#11 token text fields are fixed-length and blank-padded, so spaces and NULs are stripped
    /// from both ends: a label of MyToken followed by padding becomes MyToken, and null becomes
    /// empty.
    /// </summary>
    internal static string Trim(string? value) => (value ?? string.Empty).Trim(' ', '\0');

    /// <summary>
    /// Decodes the bytes as UTF-8; null gives an empty string.
    /// </summary>
    internal static string Text(byte[]? value) => Encoding.UTF8.GetString(value ?? []);
}
