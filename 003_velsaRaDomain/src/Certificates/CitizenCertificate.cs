using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Domain.Certificates;

/// <summary>
/// One certificate the portal lists for the signed-in citizen. <see cref="Type"/> is "SIGN" or
/// "AUTH"; <see cref="IsToken"/> marks a certificate issued onto a hardware token, with the
/// organization it was issued for (null for a personal one).
/// </summary>
public sealed record CitizenCertificate(
    string SerialNumber,
    string Type,
    string CertValueB64,
    bool IsValid,
    bool IsRevoked,
    bool IsToken,
    TokenOrganization? Organization = null);

/// <summary>The citizen's certificates as the portal lists them.</summary>
public sealed record CitizenCertificateList(IReadOnlyList<CitizenCertificate> Certificates);
