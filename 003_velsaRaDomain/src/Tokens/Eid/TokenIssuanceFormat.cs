using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// The serial key issuer resolution matches on: decimal serials are rendered in hex, hex
/// serials are normalized, and anything else names no serial.
/// </summary>
public static class CertificateSerial
{
    /// <summary>
    /// Decimal serials render in hex; any other hex-digit form is lowercased and
    /// colon-stripped; anything else names no serial.
    /// </summary>
    public static string? Hex(string serial)
    {
        var text = (serial ?? string.Empty).Trim();
        if (text.Length == 0) return null;
        string hex;
        // A digits-only string is always read as decimal, so a hex serial with no letters, such as
        // "1234", is converted from decimal and becomes "4d2".
        if (text.All(c => c is >= '0' and <= '9'))
            hex = BigInteger.Parse(text, CultureInfo.InvariantCulture).ToString("x", CultureInfo.InvariantCulture);
        else
        {
            // Colons are stripped only after the decimal check, so "12:34" takes the hex path and
            // becomes "1234".
            hex = text.ToLowerInvariant().Replace(":", string.Empty, StringComparison.Ordinal);
            if (!hex.All(Uri.IsHexDigit)) return null;
        }
        // Leading zeros are dropped, then the result is padded back to whole bytes, so "000abc"
        // becomes "0abc" and any all-zero serial becomes "00".
        var trimmed = hex.TrimStart('0');
        return trimmed.Length == 0 ? "00" :
            trimmed.Length % 2 == 0 ? trimmed : "0" + trimmed;
    }

    /// <summary>The serial of a DER certificate in the cache's form; null for unparseable bytes.</summary>
    public static string? OfCertificate(byte[] der)
    {
        // Only CryptographicException becomes null; any other exception propagates.
        try
        {
            using var certificate = new X509Certificate2(der);
            // The serial's bytes, not its hex text, which a digits-only serial would have read as decimal.
            return TokenRevocation.Hex(certificate.SerialNumberBytes.Span);
        }
        catch (CryptographicException) { return null; }
    }
}

/// <summary>
/// The five-digit code computed from the two CSRs of one token.
/// </summary>
public static class TokenVerificationCode
{
    public static string FromDigest(byte[] digest)
    {
        var hash = SHA256.HashData(digest);
        // The last three bytes of the hash form a big-endian 24-bit value, from 0 to 16777215,
        // before the modulo.
        var value = (long)hash[29] << 16 | (long)hash[30] << 8 | hash[31];
        // The result is always five digits with leading zeros kept; 123 becomes "00123".
        return (value % 100000).ToString("D5", CultureInfo.InvariantCulture);
    }
    public static byte[] Digest(byte[] csrAuth, byte[] csrSign)
    {
        var cAuth = SHA256.HashData(csrAuth);
        var cSign = SHA256.HashData(csrSign);
        // The 64-byte buffer holds the auth hash first, then the sign hash, so swapping the two
        // requests changes the code.
        var packed = new byte[cAuth.Length + cSign.Length];
        var offset = 0;
        cAuth.CopyTo(packed.AsSpan(offset, cAuth.Length));
        offset += cAuth.Length;
        cSign.CopyTo(packed.AsSpan(offset, cSign.Length));
        offset += cSign.Length;
        return SHA256.HashData(packed);
    }

    public static string From(byte[] csrAuth, byte[] csrSign) => FromDigest(Digest(csrAuth, csrSign));
}
