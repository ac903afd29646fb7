using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// One certificate of a token, with the subject already broken into the
/// fields the UI shows.
/// </summary>
public sealed record EidTokenCertificate(
    byte[] KeyId,
    byte[] Der,
    string Subject,
    string SerialHex,
    DateTimeOffset? NotBefore,
    DateTimeOffset? NotAfter,
    string? Surname,
    string? GivenName,
    string? CommonName,
    string? SubjectSerial,
    string IssuerDn,
    bool Revoked)
{
    public string KeyIdHex => Convert.ToHexString(KeyId).ToLowerInvariant();

    /// <summary>
    /// A certificate whose dates did not parse has a null NotAfter, and comparing null with now
    /// gives false, so it never counts as valid. NotBefore is not checked.
    /// </summary>
    public bool IsValid(DateTimeOffset now) => !Revoked && NotAfter > now;

    /// <summary>
    /// Reads one certificate object; null for any other object or an empty
    /// value. A value that does not parse is kept, with the object's label
    /// as subject.
    /// </summary>
    public static EidTokenCertificate? Parse(EidTokenObject tokenObject, IReadOnlySet<string> revokedSerials)
    {
        ArgumentNullException.ThrowIfNull(tokenObject);
        ArgumentNullException.ThrowIfNull(revokedSerials);
        if (tokenObject.Kind != EidObjectKind.Certificate || tokenObject.Value is not { Length: > 0 } der)
        {
            return null;
        }

        try
        {
            using var cert = new X509Certificate2(der);
            string? surname = null, givenName = null, cn = null, serial = null;
            // Reversed order walks the subject from its last RDN to its first. With ??=, the first
            // value met for each field wins when a type repeats.
            foreach (var rdn in cert.SubjectName.EnumerateRelativeDistinguishedNames(reversed: true))
            {
                // Multi-valued RDNs are skipped, so a surname or name held inside one is left
                // null.
                if (rdn.HasMultipleElements)
                {
                    continue;
                }

                var value = rdn.GetSingleElementValue();
                switch (rdn.GetSingleElementType().Value)
                {
                    case "2.5.4.4": // surname
                        surname ??= value;
                        break;
                    case "2.5.4.42": // given name
                        givenName ??= value;
                        break;
                    case "2.5.4.3": // common name
                        cn ??= value;
                        break;
                    case "2.5.4.5": // serial number
                        serial ??= value;
                        break;
                }
            }

            // The revocation lookup uses this hex form, so revokedSerials must hold serials
            // written the same way. It is taken from the serial's bytes, as the platform's hex text
            // would be read as decimal when it holds digits only.
            var serialHex = TokenRevocation.Hex(cert.SerialNumberBytes.Span);
            return new EidTokenCertificate(
                tokenObject.Id,
                der,
                cert.Subject,
                serialHex,
                new DateTimeOffset(cert.NotBefore.ToUniversalTime(), TimeSpan.Zero),
                new DateTimeOffset(cert.NotAfter.ToUniversalTime(), TimeSpan.Zero),
                surname,
                givenName,
                cn,
                serial,
                cert.Issuer,
                revokedSerials.Contains(serialHex));
        }
        catch (CryptographicException)
        {
            // An unreadable value is still returned, keyed by the object's id, so the token keeps
            // listing it. It has no dates, so IsValid is false, and it is never marked revoked.
            return new EidTokenCertificate(
                tokenObject.Id, der, tokenObject.Label, "—", null, null, null, null, null, null, string.Empty, false);
        }
    }
}
