/*
 * Wraps one open PKCS#11 session and turns each token operation into a Result. Every method runs
 * synchronously inside Do or Get, which return completed tasks and map Pkcs11, key-not-found and
 * cryptographic exceptions to API errors. Objects are found by class plus a CKA_ID decoded from
 * hex, and are described through Describe and KeyOf. Key pairs, certificates and CSRs are created
 * on the token, with the CSR signed through SignAsync by a nested X509SignatureGenerator.
 * SignAsync uses the PIN kept after Login for keys that need it on each signature, so Login must
 * come before signing with such keys.
 */
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace velsaRa.Infrastructure.Tokens.Pkcs11;

/// <summary>
/// An open PKCS#11 session of <see cref="Pkcs11TokenProvider"/>. Object ids are CKA_ID in hex; the
/// PIN is kept after login for keys that ask for it again on every signature (CKA_ALWAYS_AUTHENTICATE).
/// </summary>
internal sealed class Pkcs11Session : ITokenSession
{
    // DER of the P-256 and P-384 curve OIDs (CKA_EC_PARAMS).
    private static readonly byte[] P256 = [0x06, 0x08, 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x03, 0x01, 0x07];
    private static readonly byte[] P384 = [0x06, 0x05, 0x2B, 0x81, 0x04, 0x00, 0x22];
    // DigestInfo prefix of a SHA-256 hash for PKCS#1 v1.5 (RFC 8017 §9.2).
    private static readonly byte[] Sha256DigestInfo = Convert.FromHexString("3031300d060960864801650304020105000420");

    private readonly ISession _session;
    /// <summary>
    /// Set only by a successful Login and cleared by Logout and Dispose; null means not logged in.
    /// </summary>
    private string? _pin;

    public Pkcs11Session(ISession session, TokenInfo info)
    {
        _session = session;
        Info = info;
    }

    public TokenInfo Info { get; }
    public bool IsLoggedIn => _pin is not null;

    internal void Login(string pin)
    {
        try
        {
            // A session that is already logged in counts as success, and the PIN is still stored
            // for later per-signature use.
            _session.Login(CKU.CKU_USER, pin);
        }
        catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_USER_ALREADY_LOGGED_IN)
        {
        }
        _pin = pin;
    }

    public Task<Result> LoginAsync(string pin, CancellationToken ct = default) => Do(() => Login(pin));

    public Task<Result> LogoutAsync(CancellationToken ct = default) => Do(() =>
    {
        // Logout without a prior Login does nothing; the PIN is dropped before the token call, so
        // IsLoggedIn is false even if that call fails.
        if (_pin is null) return;
        _pin = null;
        _session.Logout();
    });

    public Task<Result> ChangePinAsync(string oldPin, string newPin, CancellationToken ct = default) => Do(() =>
    {
        _session.SetPin(oldPin, newPin);
        // The kept PIN follows the change only when one is kept; a logged-out session stays
        // without one.
        if (_pin is not null) _pin = newPin;
    });

    /// <summary>
    /// An empty template finds every visible object; objects that Describe cannot classify are
    /// dropped by OfType.
    /// </summary>
    public Task<Result<IReadOnlyList<TokenObject>>> ListObjectsAsync(CancellationToken ct = default)
        => Get<IReadOnlyList<TokenObject>>(() => _session.FindAllObjects([]).Select(Describe).OfType<TokenObject>().ToList());

    public Task<Result<byte[]>> ReadCertificateAsync(string objectId, CancellationToken ct = default) => Get(() =>
        Find(CKO.CKO_CERTIFICATE, objectId) is { } cert
            ? Result<byte[]>.Success(_session.GetAttributeValue(cert, [CKA.CKA_VALUE])[0].GetValueAsByteArray())
            : Result<byte[]>.Failure(ApiError.NotFound("certificate_not_found")));

    /// <summary>
    /// <see cref="SigningAlg.Ecdsa256Raw"/> hashes the data with SHA-256; <see cref="SigningAlg.PreHashed"/>
    /// and <see cref="SigningAlg.RsaPkcs1Sha256"/> take a 32-byte SHA-256 digest. EC signatures come back as raw r‖s.
    /// </summary>
    public Task<Result<byte[]>> SignAsync(string keyId, byte[] data, SigningAlg algorithm, CancellationToken ct = default) => Get(() =>
    {
        ArgumentNullException.ThrowIfNull(data);
        // A malformed hex id is treated as not found.
        if (Find(CKO.CKO_PRIVATE_KEY, keyId) is not { } key) return Result<byte[]>.Failure(ApiError.NotFound("key_not_found"));
        var attributes = _session.GetAttributeValue(key, [CKA.CKA_KEY_TYPE, CKA.CKA_ALWAYS_AUTHENTICATE]);
        var ec = attributes[0].GetValueAsUlong() == (ulong)CKK.CKK_EC;
        (CKM Mechanism, byte[] Input)? plan = (algorithm, ec) switch
        {
            (SigningAlg.Ecdsa256Raw, true) => (CKM.CKM_ECDSA, SHA256.HashData(data)),
            (SigningAlg.PreHashed, true) when data.Length == 32 => (CKM.CKM_ECDSA, data),
            (SigningAlg.PreHashed or SigningAlg.RsaPkcs1Sha256, false) when data.Length == 32 => (CKM.CKM_RSA_PKCS, [.. Sha256DigestInfo, .. data]),
            _ => null,
        };
        // Example: RsaPkcs1Sha256 on an RSA key with a 32-byte digest signs the 19-byte DigestInfo
        // prefix plus the digest, 51 bytes in all. Ecdsa256Raw on an RSA key, or pre-hashed input
        // of any other length, lands here.
        if (plan is not { } p) return Result<byte[]>.Failure(ApiError.BadRequest("mechanism_unsupported"));
        var mechanism = _session.Factories.MechanismFactory.Create(p.Mechanism);
        // An unreadable CKA_ALWAYS_AUTHENTICATE counts as false, so the plain sign call is used.
        var always = !attributes[1].CannotBeRead && attributes[1].GetValueAsBool();
        // Such a key needs the kept PIN, so a session never logged in through Login gets
        // pin_required.
        if (always && _pin is null) return Result<byte[]>.Failure(ApiError.Unauthorized("pin_required"));
        return Result<byte[]>.Success(always ? _session.Sign(mechanism, key, _pin, p.Input) : _session.Sign(mechanism, key, p.Input));
    });

    /// <summary>EC (P-256 or P-384) or RSA key pair with the given CKA_ID (hex) and label; returns the private key.</summary>
    public Task<Result<TokenObject>> GenerateKeyPairAsync(KeyParams parameters, CancellationToken ct = default) => Get(() =>
    {
        ArgumentNullException.ThrowIfNull(parameters);
        var f = _session.Factories.ObjectAttributeFactory;
        // The hex id becomes CKA_ID on both halves, which is how the pair, and later its
        // certificate, are found together.
        var id = Convert.FromHexString(parameters.KeyId);
        var ec = string.Equals(parameters.Algorithm, "EC", StringComparison.OrdinalIgnoreCase);
        // For EC, KeySizeBits 384 selects P-384 and every other value P-256; for RSA it becomes
        // CKA_MODULUS_BITS.
        var pub = new List<IObjectAttribute>
        {
            f.Create(CKA.CKA_TOKEN, true), f.Create(CKA.CKA_VERIFY, true),
            f.Create(CKA.CKA_LABEL, parameters.Label), f.Create(CKA.CKA_ID, id),
            ec ? f.Create(CKA.CKA_EC_PARAMS, parameters.KeySizeBits == 384 ? P384 : P256) : f.Create(CKA.CKA_MODULUS_BITS, (ulong)parameters.KeySizeBits),
        };
        // The private key is stored on the token, marked private and sensitive, not extractable,
        // and allowed to sign.
        var priv = new List<IObjectAttribute>
        {
            f.Create(CKA.CKA_TOKEN, true), f.Create(CKA.CKA_PRIVATE, true), f.Create(CKA.CKA_SENSITIVE, true),
            f.Create(CKA.CKA_EXTRACTABLE, false), f.Create(CKA.CKA_SIGN, true),
            f.Create(CKA.CKA_LABEL, parameters.Label), f.Create(CKA.CKA_ID, id),
        };
        var mechanism = _session.Factories.MechanismFactory.Create(ec ? CKM.CKM_EC_KEY_PAIR_GEN : CKM.CKM_RSA_PKCS_KEY_PAIR_GEN);
        _session.GenerateKeyPair(mechanism, pub, priv, out _, out var privateKey);
        // Describe reads back the new private key; the public handle is discarded.
        return Result<TokenObject>.Success(Describe(privateKey)!);
    });

    public Task<Result<TokenObject>> ImportCertificateAsync(byte[] derCert, string keyId, string label, CancellationToken ct = default)
        => Get(() => Result<TokenObject>.Success(Describe(WriteCertificate(derCert, Convert.FromHexString(keyId), label))!));

    /// <summary>A PEM PKCS#10 request with CN=<paramref name="subjectCn"/>, signed on the token with the key.</summary>
    public Task<Result<string>> BuildCsrAsync(string keyId, string subjectCn, CancellationToken ct = default) => Get(() =>
    {
        // The public key object is needed because the request embeds it; the private key with the
        // same id does the signing.
        if (Find(CKO.CKO_PUBLIC_KEY, keyId) is not { } pub) return Result<string>.Failure(ApiError.NotFound("key_not_found"));
        var publicKey = PublicKeyOf(pub);
        var ec = publicKey.Oid.Value == "1.2.840.10045.2.1";
        var request = new CertificateRequest(new X500DistinguishedName("CN=" + subjectCn), publicKey, HashAlgorithmName.SHA256);
        var generator = new TokenSignatureGenerator(publicKey, ec, digest =>
        {
            // SignAsync completes synchronously, so blocking on it waits on nothing; a failed
            // Result becomes a CryptographicException, which Get maps to certificate_invalid.
            var signed = SignAsync(keyId, digest, SigningAlg.PreHashed).GetAwaiter().GetResult();
            return signed.IsSuccess ? signed.Value : throw new CryptographicException(signed.Error.Message);
        });
        return Result<string>.Success(PemEncoding.WriteString("CERTIFICATE REQUEST", request.CreateSigningRequest(generator)));
    });

    /// <summary>Stores the certificate beside the key pair whose public key it carries.</summary>
    public Task<Result> InstallIssuedCertificateAsync(byte[] derCert, CancellationToken ct = default) => Do(() =>
    {
        using var cert = X509CertificateLoader.LoadCertificate(derCert);
        var spki = cert.PublicKey.ExportSubjectPublicKeyInfo();
        foreach (var pub in _session.FindAllObjects([_session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY)]))
        {
            // Keys are matched by comparing each public key's DER SubjectPublicKeyInfo with the
            // certificate's, and the first match wins.
            if (!PublicKeyOf(pub).ExportSubjectPublicKeyInfo().AsSpan().SequenceEqual(spki)) continue;
            var attributes = _session.GetAttributeValue(pub, [CKA.CKA_ID, CKA.CKA_LABEL]);
            WriteCertificate(derCert, attributes[0].GetValueAsByteArray(), attributes[1].GetValueAsString());
            return;
        }
        // No public key matches, which Get turns into key_not_found.
        throw new KeyNotFoundException();
    });

    public Task<Result> DeleteObjectAsync(string objectId, TokenObjectKind kind, CancellationToken ct = default) => Do(() =>
    {
        var cls = kind switch
        {
            TokenObjectKind.Certificate => CKO.CKO_CERTIFICATE,
            TokenObjectKind.PrivateKey => CKO.CKO_PRIVATE_KEY,
            TokenObjectKind.PublicKey => CKO.CKO_PUBLIC_KEY,
            _ => CKO.CKO_DATA,
        };
        // Every object of that class with the id is destroyed, since CKA_ID need not be unique.
        var found = FindAll(cls, objectId);
        // Also reached for a malformed id, and reported as key_not_found whatever the kind.
        if (found.Count == 0) throw new KeyNotFoundException();
        found.ForEach(_session.DestroyObject);
    });

    public void Dispose()
    {
        _pin = null;
        _session.Dispose();
    }

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }

    private IObjectHandle WriteCertificate(byte[] der, byte[] id, string label)
    {
        // Loading the DER first rejects a malformed certificate with a CryptographicException and
        // supplies the subject name.
        using var cert = X509CertificateLoader.LoadCertificate(der);
        var f = _session.Factories.ObjectAttributeFactory;
        return _session.CreateObject(
        [
            f.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE), f.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
            f.Create(CKA.CKA_TOKEN, true), f.Create(CKA.CKA_PRIVATE, false),
            f.Create(CKA.CKA_SUBJECT, cert.SubjectName.RawData), f.Create(CKA.CKA_VALUE, der),
            f.Create(CKA.CKA_LABEL, label), f.Create(CKA.CKA_ID, id),
        ]);
    }

    /// <summary>The public key object as a .NET <see cref="PublicKey"/> (EC point or RSA modulus/exponent).</summary>
    private PublicKey PublicKeyOf(IObjectHandle pub)
    {
        var attributes = _session.GetAttributeValue(pub, [CKA.CKA_KEY_TYPE, CKA.CKA_EC_PARAMS, CKA.CKA_EC_POINT, CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT]);
        // Any key type other than EC is read as an RSA modulus and exponent.
        if (attributes[0].GetValueAsUlong() == (ulong)CKK.CKK_EC)
        {
            var point = velsaRa.Domain.Tokens.Eid.EcP256.UnwrapEcPoint(attributes[2].GetValueAsByteArray());
            // The unwrapped point is read as one leading byte, then X and Y of equal length; for
            // P-256, 65 bytes give size 32, with X in bytes 1–32 and Y in bytes 33–64.
            var size = (point.Length - 1) / 2;
            // Curve parameters equal to the P-384 encoding give P-384; anything else is taken as
            // P-256.
            using var ec = ECDsa.Create(new ECParameters
            {
                Curve = attributes[1].GetValueAsByteArray().AsSpan().SequenceEqual(P384) ? ECCurve.NamedCurves.nistP384 : ECCurve.NamedCurves.nistP256,
                Q = new ECPoint { X = point[1..(1 + size)], Y = point[(1 + size)..] },
            });
            return new PublicKey(ec);
        }
        using var rsa = RSA.Create(new RSAParameters { Modulus = attributes[3].GetValueAsByteArray(), Exponent = attributes[4].GetValueAsByteArray() });
        return new PublicKey(rsa);
    }

    private TokenObject? Describe(IObjectHandle handle)
    {
        var attributes = _session.GetAttributeValue(handle, [CKA.CKA_CLASS, CKA.CKA_ID, CKA.CKA_LABEL, CKA.CKA_PRIVATE, CKA.CKA_MODIFIABLE]);
        // Objects whose class cannot be read, or is none of the four kinds, are left out of
        // listings.
        if (attributes[0].CannotBeRead) return null;
        var kind = attributes[0].GetValueAsUlong() switch
        {
            (ulong)CKO.CKO_CERTIFICATE => TokenObjectKind.Certificate,
            (ulong)CKO.CKO_PRIVATE_KEY => TokenObjectKind.PrivateKey,
            (ulong)CKO.CKO_PUBLIC_KEY => TokenObjectKind.PublicKey,
            (ulong)CKO.CKO_DATA => TokenObjectKind.Data,
            _ => (TokenObjectKind?)null,
        };
        if (kind is not { } k) return null;
        var id = attributes[1].CannotBeRead ? "" : Convert.ToHexString(attributes[1].GetValueAsByteArray() ?? []);
        var label = attributes[2].CannotBeRead ? null : Pkcs11TokenProvider.Text(attributes[2].GetValueAsByteArray());
        // A certificate's bits are its DER length times eight, so 1,200 bytes give 9,600;
        // certificates never report CanSign.
        var (algorithm, bits, canSign) = k switch
        {
            TokenObjectKind.Certificate => ("X.509", (_session.GetAttributeValue(handle, [CKA.CKA_VALUE])[0].GetValueAsByteArray()?.Length ?? 0) * 8, false),
            TokenObjectKind.PrivateKey or TokenObjectKind.PublicKey => KeyOf(handle, k),
            _ => ("", 0, false),
        };
        return new TokenObject(id, label, k, algorithm, bits,
            !attributes[3].CannotBeRead && attributes[3].GetValueAsBool(), !attributes[4].CannotBeRead && attributes[4].GetValueAsBool()) { CanSign = canSign };
    }

    private (string Algorithm, int Bits, bool CanSign) KeyOf(IObjectHandle handle, TokenObjectKind kind)
    {
        var attributes = _session.GetAttributeValue(handle, [CKA.CKA_KEY_TYPE, CKA.CKA_EC_PARAMS, CKA.CKA_MODULUS, CKA.CKA_SIGN]);
        // Only private keys can sign, and only when CKA_SIGN reads true.
        var canSign = kind == TokenObjectKind.PrivateKey && !attributes[3].CannotBeRead && attributes[3].GetValueAsBool();
        var type = attributes[0].CannotBeRead ? ulong.MaxValue : attributes[0].GetValueAsUlong();
        // EC size comes from the curve parameters: 384 for the P-384 encoding and 256 otherwise,
        // including when they cannot be read.
        if (type == (ulong)CKK.CKK_EC)
            return ("EC", !attributes[1].CannotBeRead && attributes[1].GetValueAsByteArray().AsSpan().SequenceEqual(P384) ? 384 : 256, canSign);
        // RSA size is the modulus length in bits, so a 256-byte modulus reports 2048.
        if (type == (ulong)CKK.CKK_RSA)
            return ("RSA", attributes[2].CannotBeRead ? 0 : (attributes[2].GetValueAsByteArray()?.Length ?? 0) * 8, canSign);
        return ("", 0, canSign);
    }

    private IObjectHandle? Find(CKO cls, string hexId) => FindAll(cls, hexId).FirstOrDefault();

    private List<IObjectHandle> FindAll(CKO cls, string hexId)
    {
        byte[] id;
        // A malformed hex id yields no matches rather than an exception, so every lookup treats it
        // as not found.
        try { id = Convert.FromHexString(hexId); }
        catch (FormatException) { return []; }
        var f = _session.Factories.ObjectAttributeFactory;
        return _session.FindAllObjects([f.Create(CKA.CKA_CLASS, cls), f.Create(CKA.CKA_ID, id)]);
    }

    private static Task<Result> Do(Action body)
    {
        // Get returns an already completed task, so reading Result here does not block.
        var done = Get(() => { body(); return Result<bool>.Success(true); }).Result;
        return Task.FromResult(done.IsSuccess ? Result.Success() : Result.Failure(done.Error));
    }

    private static Task<Result<T>> Get<T>(Func<T> body) => Get(() => Result<T>.Success(body()));

    /// <summary>
    /// Exceptions of other types are not caught and leave this method as thrown, not as a faulted
    /// task.
    /// </summary>
    private static Task<Result<T>> Get<T>(Func<Result<T>> body)
    {
        try
        {
            return Task.FromResult(body());
        }
        catch (Pkcs11Exception ex)
        {
            return Task.FromResult(Result<T>.Failure(Pkcs11TokenProvider.Map(ex)));
        }
        catch (KeyNotFoundException)
        {
            return Task.FromResult(Result<T>.Failure(ApiError.NotFound("key_not_found")));
        }
        catch (CryptographicException ex)
        {
            // Also covers a certificate that fails to load and a CSR signature that fails on the
            // token.
            return Task.FromResult(Result<T>.Failure(ApiError.BadRequest("certificate_invalid", ex.Message)));
        }
    }

    /// <summary>Signs certificate requests with a token key: the token gets the SHA-256 digest of the request.</summary>
    private sealed class TokenSignatureGenerator(PublicKey key, bool ec, Func<byte[], byte[]> signDigest) : X509SignatureGenerator
    {
        protected override PublicKey BuildPublicKey() => key;

        /// <summary>
        /// The identifier is fixed to SHA-256 whatever hash name is passed in.
        /// </summary>
        public override byte[] GetSignatureAlgorithmIdentifier(HashAlgorithmName hashAlgorithm) => ec
            ? Convert.FromHexString("300a06082a8648ce3d040302")            // ecdsa-with-SHA256
            : Convert.FromHexString("300d06092a864886f70d01010b0500");     // sha256WithRSAEncryption

        public override byte[] SignData(byte[] data, HashAlgorithmName hashAlgorithm)
        {
            // The token gets only the digest; signing through SignAsync as PreHashed adds the
            // DigestInfo prefix for RSA.
            var signature = signDigest(SHA256.HashData(data));
            if (!ec) return signature;
            // Raw r‖s becomes the DER ECDSA-Sig-Value a certificate request carries.
            var half = signature.Length / 2;
            // Example: a 64-byte r‖s splits at 32 into r and s, each written as an unsigned
            // INTEGER inside one SEQUENCE.
            var der = new AsnWriter(AsnEncodingRules.DER);
            using (der.PushSequence())
            {
                der.WriteIntegerUnsigned(Minimal(signature.AsSpan(0, half)));
                der.WriteIntegerUnsigned(Minimal(signature.AsSpan(half)));
            }
            return der.Encode();
        }

        /// <summary>
        /// Strips leading zero bytes but keeps at least one, so 00 00 7F gives 7F and an all-zero
        /// value gives a single 00.
        /// </summary>
        private static ReadOnlySpan<byte> Minimal(ReadOnlySpan<byte> value)
        {
            var i = 0;
            while (i < value.Length - 1 && value[i] == 0) i++;
            return value[i..];
        }
    }
}
