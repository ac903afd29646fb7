// Stand-in for the eID portal's certificate authority (stubs/Portal): an in-memory ECDSA P-256 CA
// that issues certificates for the public keys in the CSRs it receives.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace velsaRa.Stubs.Portal;

/// <summary>The stand-in portal's own CA. Keys live only in memory.</summary>
public sealed class PortalCa : IDisposable
{
    /// <summary>Where issued certificates point for revocation (TokenRevocation only takes this host).</summary>
    public const string CrlUrl = "http://crl.issuer.example/crl/ca";

    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    public PortalCa()
    {
        var req = new CertificateRequest("CN=velsaRa Stand-in Portal CA, O=Stand-in, C=MN", _key, HashAlgorithmName.SHA256);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        Certificate = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
    }

    public X509Certificate2 Certificate { get; }

    public string CertificatePem => Certificate.ExportCertificatePem();

    /// <summary>Issues a certificate for <paramref name="publicKey"/>; the subject is the portal's, not the CSR's.</summary>
    public X509Certificate2 Issue(PublicKey publicKey, X500DistinguishedName subject, X509KeyUsageFlags usage, TimeSpan lifetime)
    {
        var req = new CertificateRequest(subject, publicKey, HashAlgorithmName.SHA256);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Certificate, true, false));
        req.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension([CrlUrl]));
        var serial = RandomNumberGenerator.GetBytes(12);
        serial[0] = (byte)(serial[0] & 0x7F | 0x10);
        var now = DateTimeOffset.UtcNow;
        return req.Create(Certificate.SubjectName, X509SignatureGenerator.CreateForECDsa(_key), now.AddMinutes(-5), now + lifetime, serial);
    }

    public void Dispose()
    {
        Certificate.Dispose();
        _key.Dispose();
    }
}
