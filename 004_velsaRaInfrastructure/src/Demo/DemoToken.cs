using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Infrastructure.Demo;

public sealed class DemoToken : IDisposable
{
    public const string Serial = "DEMO000000000001";
    public const string Reader = "e-ID Demo Reader";
    static readonly byte[] Atr = [0x3B, 0x9F, 0x95, 0x81, 0x31, 0xFE, 0x9F, 0x00, 0x66, 0x46, 0x53,
                                  0x05, 0x40, 0x31, 0x18, 0x71, 0xDF, 0x00, 0x00, 0x03, 0x90, 0x00, 0xF9];
    const int MaxPin = 6, MaxPuk = 6;

    readonly Func<DateTimeOffset> _now;
    public DemoToken() : this(() => DateTimeOffset.UtcNow) { }
    readonly object _gate = new();
    string _label = "eID (демо)";
    string _pin = "1234", _puk = "12345678";
    int _pinRetries = MaxPin, _pukRetries = MaxPuk;
    readonly Dictionary<string, ECDsa> _keys = new(StringComparer.Ordinal);
    readonly Dictionary<string, byte[]> _certs = new(StringComparer.Ordinal);
    readonly Dictionary<string, TokenOrganization> _issuedFor = new(StringComparer.Ordinal);

    public DemoToken(Func<DateTimeOffset> now)
    {
        _now = now;
        foreach (var role in EidKeyPolicy.Roles)
        {
            var id = Hex(EidKeyPolicy.Primary.Id(role));
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            _keys[id] = key;
            _certs[id] = Issue(key, role);
            _issuedFor[id] = DemoMode.Organization;
        }
    }

    public EidTokenSnapshot Snapshot()
    {
        lock (_gate)
        {
            // CKF_USER_PIN_INITIALIZED | CKF_TOKEN_INITIALIZED, plus CKF_USER_PIN_LOCKED when locked.
            ulong flags = EidTokenInfo.CkfUserPinInitialized | EidTokenInfo.CkfTokenInitialized | (_pinRetries == 0 ? EidTokenInfo.CkfUserPinLocked : 0UL);
            var info = new[] { new EidTokenInfo(_label, "EnterSafe (demo)", "PKCS#15 emulated", Serial,
                flags,
                4, 16, Reader) };
            var objects = new Dictionary<string, IReadOnlyList<EidTokenObject>> { [Serial] = ObjectsLocked() };
            var cards = new[] { new EidCard(Reader, Atr) };
            var retries = new Dictionary<string, EidPinRetries>
                { [Serial] = new(_pinRetries, _pukRetries) };
            return new(info, objects, cards, retries, null);
        }
    }

    public IReadOnlyList<EidTokenObject> Objects() { lock (_gate) return ObjectsLocked(); }
    public string Label { get { lock (_gate) return _label; } }
    public bool IsPinLocked { get { lock (_gate) return _pinRetries == 0; } }

    /// <summary>The token's certificates with their organization ticket, as the controller sees them.</summary>
    public IReadOnlyList<(string Slot, byte[] Certificate, TokenOrganization? Organization)> CertificateRows()
    {
        lock (_gate)
        {
            var set = EidKeyPolicy.CertifiedSet(ObjectsLocked());
            // No certified set means no certificate rows at all, even if some certificates are
            // stored.
            if (set is null) return [];
            return EidKeyPolicy.Roles
                .Select(r => (Slot: r == EidKeyRole.Auth ? "AUTH" : "SIGN", Id: Hex(set.Id(r))))
                .Where(x => _certs.ContainsKey(x.Id))
                .Select(x => (x.Slot, _certs[x.Id], _issuedFor.GetValueOrDefault(x.Id)))
                .ToList();
        }
    }

    /// <summary>The certificate with this id, or null when the slot is empty.</summary>
    public byte[]? Certificate(byte[] keyId)
    {
        lock (_gate) return _certs.TryGetValue(Hex(keyId), out var c) ? c : null;
    }

    public void Login(string entered)
    {
        lock (_gate) LoginLocked(entered);
    }

    public void ChangePin(string oldPin, string newPin)
    {
        lock (_gate)
        {
            // Mirror C_SetPIN: the old PIN must verify, and proves the caller
            // logged in or may log in.
            LoginLocked(oldPin);
            // Only reached when LoginLocked returned, so a wrong old PIN throws and costs a retry
            // without changing the PIN.
            _pin = newPin;
        }
    }

    /// <summary>
    /// Unblocks the PIN with the PUK and sets a new one (C_SetPIN as SO). The
    /// card counts PUK failures with their own counter, but the observable
    /// contract is the same as PIN's: a wrong PUK lowers the retries, the last
    /// one locks the card, and success restores both counters.
    /// </summary>
    public void Unblock(string puk, string newPin)
    {
        lock (_gate)
        {
            if (_pukRetries == 0)
                throw new EidTokenException(EidTokenError.PukBlocked);
            if (!string.Equals(puk, _puk, StringComparison.Ordinal))
            {
                _pukRetries--;
                // Reaching zero reports PukBlocked, the same error later calls get from the
                // check above.
                throw _pukRetries == 0
                    ? new EidTokenException(EidTokenError.PukBlocked)
                    : new EidTokenException(EidTokenError.PukIncorrect, null, null, null, null, null, _pukRetries);
            }
            // The PUK counter is reset along with the PIN counter, so a success clears earlier PUK
            // failures too.
            _pukRetries = MaxPuk;
            _pin = newPin;
            _pinRetries = MaxPin;
        }
    }

    /// <summary>C_InitToken: a fresh format — new label and PINs, every object gone.</summary>
    public void Initialize(string label, string pin, string puk)
    {
        lock (_gate)
        {
            _label = string.IsNullOrEmpty(label) ? "eID" : label;
            _pin = pin; _puk = puk;
            _pinRetries = MaxPin; _pukRetries = MaxPuk;
            // Keys are disposed before the maps are cleared, since nothing else holds them after
            // this.
            foreach (var key in _keys.Values) key.Dispose();
            _keys.Clear(); _certs.Clear(); _issuedFor.Clear();
        }
    }

    /// <summary>
    /// Makes the token hold the staged pair too — keeping an existing pair when
    /// the interrupted attempt had already generated one — and returns the plan
    /// (C_GenerateKeyPair after a PIN login).
    /// </summary>
    public EidKeyPlan PrepareIssuanceKeys(string pin)
    {
        lock (_gate)
        {
            LoginLocked(pin);
            var plan = EidKeyPolicy.Plan(ObjectsLocked());
            // Generates only the roles the plan asks for, so keys from an interrupted attempt are
            // kept.
            foreach (var role in plan.Generate)
                _keys[Hex(plan.Keys.Id(role))] = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            return plan;
        }
    }

    /// <summary>
    /// C_StoreCertificate + C_DestroyObject, each PIN-guarded. The token keeps
    /// only the set it chose and is relabelled to the given label. Throws
    /// when a certificate does not match its key.
    /// </summary>
    public bool CompleteIssuance(string pin, EidKeySet set, byte[] auth, byte[] sign, string tokenLabel, TokenOrganization? organization)
    {
        lock (_gate)
        {
            LoginLocked(pin);
            foreach (var (role, cert) in new[] { (EidKeyRole.Auth, auth), (EidKeyRole.Sign, sign) })
            {
                if (_keys.TryGetValue(Hex(set.Id(role)), out var key)
                    && EcP256.PublicPoint(cert) is { } point && point.AsSpan().SequenceEqual(Point(key)))
                    continue;
                throw new EidTokenException(EidTokenError.CertificateKeyMismatch);
            }
            // Certificates are stored only after both pass the point check, so a mismatch leaves
            // the token's certificates and organizations as they were.
            _certs[Hex(set.Auth)] = auth;
            _certs[Hex(set.Sign)] = sign;
            _issuedFor[Hex(set.Auth)] = organization;
            _issuedFor[Hex(set.Sign)] = organization;
            foreach (var obsolete in EidKeyPolicy.ObsoleteIds(set).Select(Hex))
            {
                if (_keys.Remove(obsolete, out var key)) key.Dispose();
                _certs.Remove(obsolete);
                _issuedFor.Remove(obsolete);
            }
            // The staged pair (held when the issuance sealed into the attempt)
            // becomes the primary pair — the card replaces its keys wholesale.
            if (set.Equals(EidKeyPolicy.Staged))
                foreach (var role in EidKeyPolicy.Roles)
                {
                    var from = Hex(set.Id(role));
                    var to = Hex(EidKeyPolicy.Primary.Id(role));
                    if (_keys.Remove(from, out var key)) _keys[to] = key;
                    if (_certs.Remove(from, out var c)) _certs[to] = c;
                    // Always writes the primary entry, so a staged key without an organization
                    // leaves null rather than the old primary's organization.
                    _issuedFor[to] = _issuedFor.Remove(from, out var o) ? o : null;
                }
            if (!string.IsNullOrEmpty(tokenLabel)) _label = tokenLabel;
            return true;
        }
    }

    /// <summary>C_DestroyObject on the pair a failed issuance left unfinished.</summary>
    public void CancelIssuance(string pin, EidKeySet set)
    {
        lock (_gate)
        {
            LoginLocked(pin);
            // Keys that already have a certificate are skipped, so an issued pair sharing these
            // ids survives the cancel.
            foreach (var id in set.Ids.Select(Hex).Where(id => !_certs.ContainsKey(id)))
                if (_keys.Remove(id, out var key)) key.Dispose();
        }
    }

    /// <summary>A CSR for the slot's EC P-256 key, signed with it.</summary>
    public byte[] Csr(string pin, byte[] keyId)
    {
        lock (_gate)
        {
            LoginLocked(pin);
            var key = KeyLocked(keyId);
            return EidCsr.BuildP256(Point(key),
                digest => key.SignHash(digest, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
        }
    }

    /// <summary>
    /// C_Sign: the PIN is checked before the key id, and the signature is
    /// IEEE P1363 — raw r‖s.
    /// </summary>
    public byte[] SignDigest(string pin, byte[] keyId, byte[] digest)
    {
        lock (_gate)
        {
            LoginLocked(pin);
            return KeyLocked(keyId).SignHash(digest, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
    }

    /// <summary>C_Sign under a single standing login — the PIN was checked once, by C_Login.</summary>
    public byte[] SignDigestLoggedIn(byte[] keyId, byte[] digest)
    {
        // No PIN is checked here, so the retry counter never changes on this path.
        lock (_gate)
            return KeyLocked(keyId).SignHash(digest, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
    }

    /// <summary>The slot's public key as an uncompressed SEC1 point.</summary>
    public byte[] PublicPoint(byte[] keyId)
    {
        lock (_gate) return Point(KeyLocked(keyId));
    }

    // ---- authentication -------------------------------------------------

    /// <summary>
    /// C_Login(CKU_USER): the entered PIN must be the real one. A wrong PIN
    /// lowers the retry counter; the last allowed attempt locks the card.
    /// A successful login restores the counter to its maximum.
    /// </summary>
    void LoginLocked(string entered)
    {
        // Checked before comparing, so a locked card rejects even the right PIN until Unblock.
        if (_pinRetries == 0)
            throw new EidTokenException(EidTokenError.PinLocked);
        if (!string.Equals(entered, _pin, StringComparison.Ordinal))
        {
            _pinRetries--;
            // The counter is lowered before the throw, so the failing attempt itself counts; with
            // one retry left, a wrong PIN throws PinLocked rather than PinIncorrect.
            throw new EidTokenException(_pinRetries == 0 ? EidTokenError.PinLocked : EidTokenError.PinIncorrect,
                null, null, null, null, null, _pinRetries);
        }
        // A correct PIN restores the full count, so failures only lock the card when they come in
        // a row.
        _pinRetries = MaxPin;
    }

    ECDsa KeyLocked(byte[] keyId)
    {
        if (!_keys.TryGetValue(Hex(keyId), out var key))
            throw new EidTokenException(EidTokenError.ObjectNotFound, "object not found");
        return key;
    }

    // ---- PKCS#15 emulation ----------------------------------------------

    /// <summary>
    /// The objects of every key: its certificate when issued, the public key,
    /// and the private key without a value.
    /// </summary>
    List<EidTokenObject> ObjectsLocked()
    {
        var list = new List<EidTokenObject>();
        // Ordered by id so the object list comes out the same on every call, whatever the
        // dictionary's order.
        foreach (var (id, key) in _keys.OrderBy(k => k.Key, StringComparer.Ordinal))
        {
            var keyId = Convert.FromHexString(id);
            // An id matching neither Sign id is treated as Auth.
            var role = id == Hex(EidKeyPolicy.Primary.Sign) || id == Hex(EidKeyPolicy.Staged.Sign)
                ? EidKeyRole.Sign : EidKeyRole.Auth;
            bool staged = id == Hex(EidKeyPolicy.Staged.Id(role));
            var label = EidKeyPolicy.Label(role, staged);

            // Only a key with a certificate gets a certificate object; the private key object
            // never carries a value.
            if (_certs.TryGetValue(id, out var cert))
                list.Add(new EidTokenObject(EidObjectKind.Certificate, keyId, label, string.Empty, cert));
            list.Add(new EidTokenObject(EidObjectKind.PublicKey, keyId, label, "EC", Point(key)));
            list.Add(new EidTokenObject(EidObjectKind.PrivateKey, keyId, label, "EC", null));
        }
        return list;
    }

    /// <summary>The uncompressed SEC1 point of a P-256 key.</summary>
    static byte[] Point(ECDsa key)
    {
        // X and Y come out as 32 bytes each for P-256, so the point is 65 bytes: 0x04, then X,
        // then Y.
        var q = key.ExportParameters(includePrivateParameters: false).Q;
        // 0x04 || X || Y
        var point = new byte[1 + q.X!.Length + q.Y!.Length];
        int offset = 0;
        point[offset++] = 0x04;
        q.X.CopyTo(point, offset); offset += q.X.Length;
        q.Y.CopyTo(point, offset); offset += q.Y.Length;
        return point;
    }

    /// <summary>A one-year certificate for the key, signed by a throwaway demo CA.</summary>
    byte[] Issue(ECDsa key, EidKeyRole role)
    {
        // A fresh CA key per certificate, disposed on return, so no two demo certificates share an
        // issuer key.
        using var issuerKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var issuerDn = new X500DistinguishedNameBuilder();
        issuerDn.AddCountryOrRegion("MN");
        issuerDn.AddOrganizationName("Demo");
        issuerDn.AddCommonName("e-ID Mongolia DEMO CA");

        var subjectDn = new X500DistinguishedNameBuilder();
        subjectDn.AddCountryOrRegion("MN");
        subjectDn.Add("2.5.4.5", "PNOMN-000000000000", UniversalTagNumber.PrintableString);
        subjectDn.Add("2.5.4.42", "Хэрэглэгч", null);
        subjectDn.Add("2.5.4.4", "Демо", null);
        subjectDn.AddCommonName("ДЕМО " + (role == EidKeyRole.Auth ? "AUTH" : "SIGN"));

        var request = new CertificateRequest(subjectDn.Build(), key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            role == EidKeyRole.Auth
                ? X509KeyUsageFlags.DigitalSignature
                : X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation,
            critical: true));
        var now = _now();
        // Backdated a day so the certificate is already valid if a clock is slightly behind _now;
        // valid for one year from there.
        var notBefore = now.AddDays(-1);
        // A positive, random 12-octet serial.
        var serial = RandomNumberGenerator.GetBytes(12);
        // Clearing the top bit keeps the DER INTEGER positive; with 12 random bytes the serial is
        // at most 95 bits.
        serial[0] &= 0x7F;
        var signer = X509SignatureGenerator.CreateForECDsa(issuerKey);
        using var certificate = request.Create(issuerDn.Build(), signer, notBefore, notBefore.AddYears(1), serial);
        return certificate.RawData;
    }

    /// <summary>
    /// Lowercase hex is the dictionary key form for every id, so all lookups must go through this.
    /// </summary>
    static string Hex(byte[] id) => Convert.ToHexString(id).ToLowerInvariant();

    public void Dispose()
    {
        lock (_gate)
        {
            // Only keys are disposed; certificates are plain byte arrays.
            foreach (var key in _keys.Values) key.Dispose();
            _keys.Clear();
        }
    }
}
