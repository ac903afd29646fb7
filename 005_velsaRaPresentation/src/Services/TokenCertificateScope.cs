using velsaRa.Domain.Certificates;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Presentation.Services;

/// <summary>
/// Finds a certificate read from a token among the person's certificates, so the token reader can
/// show the organization it was issued for.
/// </summary>
public static class TokenCertificateScope
{
    /// <summary>
    /// The person's certificate with the token certificate's serial; null for unreadable bytes or
    /// when none matches.
    /// </summary>
    public static CitizenCertificate? Find(byte[] der, IReadOnlyList<CitizenCertificate> certificates)
    {
        ArgumentNullException.ThrowIfNull(certificates);
        if (CertificateSerial.OfCertificate(der) is not { } serial)
            return null;
        return certificates.FirstOrDefault(c => CertificateSerial.Hex(c.SerialNumber) == serial);
    }
}
