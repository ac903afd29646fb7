using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Infrastructure.Esign;

/// <summary>The crypto the eSign bridge relies on: ECDSA P-256 over SHA-256 with an X.509 certificate.</summary>
public static class EsignCrypto
{
    /// <summary>
    /// Signs a fresh digest with a new P-256 key, then verifies it against the public point read
    /// from that key's self-signed certificate, and checks a changed digest fails. The text for
    /// Settings: "OK" or "FAILED" with the step that failed.
    /// </summary>
    public static string SelfTest()
    {
        const string Name = "ECDSA P-256 / SHA-256";
        try
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=velsaRa eSign self-test", key, HashAlgorithmName.SHA256);
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow.AddMinutes(5));
            var point = EcP256.PublicPoint(cert.Export(X509ContentType.Cert));
            if (point is null) return $"{Name}: FAILED (certificate key)";

            var digest = SHA256.HashData(RandomNumberGenerator.GetBytes(64));
            var signature = key.SignHash(digest);
            if (!EcP256.Verify(point, digest, signature)) return $"{Name}: FAILED (verify)";

            digest[0] ^= 1;
            return EcP256.Verify(point, digest, signature)
                ? $"{Name}: FAILED (a changed digest verified)"
                : $"{Name}: OK (sign and verify)";
        }
        catch (CryptographicException e)
        {
            return $"{Name}: FAILED ({e.Message})";
        }
    }
}
