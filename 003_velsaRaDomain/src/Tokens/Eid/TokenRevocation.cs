using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// Reads certificate revocation lists, verified against the pinned issuing CA,
/// and finds a certificate's CRL distribution point.
/// </summary>
public static class TokenRevocation
{
    public static readonly byte[] IssuingCaDer = Convert.FromBase64String(
        "MIIGmTCCBIGgAwIBAgIQKsleKuYOu3QzQ/PJZ3azrDANBgkqhkiG9w0BAQsFADBoMQswCQYD" +
        "VQQGEwJNTjEbMBkGA1UECgwSR2VyZWdlIFN5c3RlbXMgTExDMSAwHgYDVQQLDBdDZXJ0aWZp" +
        "Y2F0aW9uIEF1dGhvcml0eTEaMBgGA1UEAwwRR2VyZWdlIElzc3VpbmcgQ0EwHhcNMjYwOTI4" +
        "MTI1MTI2WhcNMzEwMTMwMDM0NjI2WjBMMSAwHgYDVQQDExdlSUQgTW9uZ29saWEgSXNzdWlu" +
        "ZyBDQTEbMBkGA1UEChMSR2VyZWdlIFN5c3RlbXMgTExDMQswCQYDVQQGEwJNTjCCAiIwDQYJ" +
        "KoZIhvcNAQEBBQADggIPADCCAgoCggIBAODBLz0Fi4QvF5L5/x+4nmcRVMvNh5RUf08Sv1x4" +
        "Md0KRKUpOLItQFuOJgR3+zG119rq8XS4DBTh3q0Tdi2qiZJ02EWp8WkgRWi8/xWh3EjVX57E" +
        "bObzSppUZRB52l1igBGt/i+lOB34nytXPu0Oe0mBFC3Hy3G/NjeugAmGtNU9QIYNp8xV//K0" +
        "QkMfISkW71ApHbyNbi7/sxE/2SZO3EcwtBdWIVGHxlFRZhRRd7jqk0kwnbDOkuJgjFSeOwPU" +
        "DtQud+fH/zTI/ZD1RyvkB5BrOh2GQpX/OTnWR2Tm+qXF1CSvvy3WvQ0ACKYejz77qrLx06vB" +
        "21ruElbzNMH5u6LN13GEoiyr507eySpvwjGT2D3cjBaAIVAGCifTB3LWqJDd1iyxuLdjYnI/" +
        "oKQ6q/HkJ4e9QTXBbp9j+R0YiLxJNB+0B2XlfpYuuOhDtlYcAWJnu7sU340Z3BFmybMnkRvv" +
        "+JotT91O65Bsf6ZTC1j/6hFMYXLsyXGWm960X2ehWP4km8UXmkIavB07ERUAHBGpJyluPd2J" +
        "tIqb9CGENaYrcJCku4aLymxHc5xuEb4ylEqjtFly7/PXk10HD+gO5HpaYBXpzFsbxTu69LH7" +
        "kt6ly5bL/QHhi8ibFnjYvzaMSv8/toxAf/tdqimYZvd8tZxr2L1E8ptm6/FikV2Rd0yLAgMB" +
        "AAGjggFZMIIBVTAOBgNVHQ8BAf8EBAMCAQYwEgYDVR0TAQH/BAgwBgEB/wIBADAdBgNVHQ4E" +
        "FgQUuKN/LGStZ3kS232eNPJGNYovuQkwHwYDVR0jBBgwFoAUX+FOCIlY444WlJuOYw3Gt3aZ" +
        "ZjswewYIKwYBBQUHAQEEbzBtMCsGCCsGAQUFBzABhh9odHRwOi8vb2NzcC5laWRtb25nb2xp" +
        "YS5tbi9vY3NwMD4GCCsGAQUFBzAChjJodHRwOi8vY3JsLmVpZG1vbmdvbGlhLm1uL2NhL2dl" +
        "cmVnZS1pc3N1aW5nLWNhLmNlcjAxBgNVHR8EKjAoMCagJKAihiBodHRwOi8vY3JsLmVpZG1v" +
        "bmdvbGlhLm1uL2NybC9jYTA/BgNVHSAEODA2MDQGCGCDcAFlAQIIMCgwJgYIKwYBBQUHAgEW" +
        "Gmh0dHBzOi8vZWlkbW9uZ29saWEubW4vY3BzMA0GCSqGSIb3DQEBCwUAA4ICAQA/DnZvqIR7" +
        "meGd9rwA97FIJpFHyCOAq93wu9UCIOYMTiQmphJoehk+c9gEARIb2aNvTMZKEqAn7lHNf87a" +
        "eFhLX4QwAzMq0oS7uT29QIf+m/2fBddeJnXv0axU1bWCZDKxJ/FzqBHkUCT5bleTSCQnWH0D" +
        "BC5UYuf9jcogFXdRVwDcX5YQA7uLEYStf8atmMbrBS8l/wrnggPhqreKnQz4KDni1QlIKSfW" +
        "LQJHj/yl7RMJOeMy9O8VJoZHELRN7+rnSJZ1fop7GNHf1D0ha6IX/HRjN+bspNFaqZDQgIix" +
        "+2nXwPN7fY7MaH5b6y6EZ/lrW5gIQXTj1w4WkIkX625/RJizl9UK5/5xabWVrf2M3AKRxn66" +
        "6uE6nj3iBR/IcUROX6+xHj373QVt8/zimHyXLlFbLj2L51myLgL7RofbEfr6nAInE/Xytonu" +
        "KWjrJxO8DC6qDzO3Dc1LK0smtoen1sVlenfBoLnuv6hYC3ndVvfRH3AUbXWJNcxxBWL6DmMA" +
        "OT504Ssjwa4VQLkJcGf36qq+fC9dGATrBCd+mAhRoQCev8CIXbCJPnly7j9evUUxqe9zRpDY" +
        "jU8RYQ8Vi04b9vF3hS9u54TS9xTkntAkvrOAXVUTh/bUSYShsg8ZUtp59y2gFP2qGGv802nV" +
        "guiuh5j2HJWd+AGknHm2/6QBPw==");

    /// <summary>
    /// The DER-encoded OID of sha256WithRSAEncryption. It is compared with the
    /// first element of an AlgorithmIdentifier only, so whether the parameters
    /// carry an explicit NULL does not matter.
    /// </summary>
    static readonly byte[] Sha256WithRsa =
        [0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B];

    /// <summary>
    /// Reads a CRL rather than regexing across it, and verifies its signature
    /// against the issuing certificate rather than trusting the feed.
    /// </summary>
    /// <remarks>
    /// Returns the revoked serials as lowercase hex, or <c>null</c> when the list
    /// is malformed, uses another signature algorithm, names another issuer, is
    /// dated in the future, has expired, or its signature does not verify.
    /// </remarks>
    public static IReadOnlySet<string> VerifiedRevokedSerials(byte[] der, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(der);

        var top = Children(der);
        // The outer element has to be a SEQUENCE, the CertificateList.
        if (top.Count == 0 || top[0].Tag != 0x30)
            return null;

        var body = Children(top[0].Value);
        // tbsCertList, signatureAlgorithm and signatureValue, with nothing after.
        if (body.Count != 3 || body[0].Tag != 0x30 || body[1].Tag != 0x30 || body[2].Tag != 0x03)
            return null;

        // The algorithm in both places, compared structurally.
        if (!FirstRaw(body[1].Value).SequenceEqual(Sha256WithRsa) || body[2].Value.Length == 0 ||
            body[2].Value.Span[0] != 0)
            return null;

        var list = Children(body[0].Value);
        // The optional version is an INTEGER, so its tag tells whether it is there.
        if (list.Count > 0 && list[0].Tag == 0x02)
            list.RemoveAt(0); // version
        // The inner algorithm has to match the outer one as well.
        if (list.Count < 3 || !FirstRaw(list[0].Value).SequenceEqual(Sha256WithRsa))
            return null;

        // The list's issuer has to be byte for byte the subject of the pinned CA.
        var issuer = list[1].Raw;
        if (CertName(IssuingCaDer, issuer: false) is not { } name || !issuer.Span.SequenceEqual(name.Span))
            return null;

        // A list dated more than five minutes ahead is refused.
        if (Time(list[2]) is not DateTimeOffset thisUpdate || thisUpdate > now.AddSeconds(300))
            return null;

        var index = 3;
        // nextUpdate is optional and is recognised by a UTCTime or GeneralizedTime tag.
        if (index < list.Count && list[index].Tag is 0x17 or 0x18)
        {
            // A list whose next update has come is refused as expired.
            if (Time(list[index]) is not DateTimeOffset nextUpdate || nextUpdate <= now)
                return null;
            index++;
        }

        var revoked = new HashSet<string>(StringComparer.Ordinal);
        if (index < list.Count && list[index].Tag == 0x30)
            foreach (var entry in Children(list[index].Value))
            {
                var serial = Children(entry.Value).FirstOrDefault();
                // An entry without an INTEGER serial rejects the whole list instead of being
                // skipped.
                if (serial.Raw.IsEmpty || serial.Tag != 0x02)
                    return null;

                // Lowercase hex without leading zero bytes.
                revoked.Add(Hex(serial.Value.Span));
            }

        // The signature is checked only after parsing, so nothing is returned until it verifies.
        using var issuerCertificate = new X509Certificate2(IssuingCaDer);
        using var key = issuerCertificate.GetRSAPublicKey();
        if (key is null ||
            !key.VerifyData(
                body[0].Raw.Span,
                body[2].Value.Span[1..],
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1))
            return null;

        return revoked;
    }

    /// <remarks>
    /// Lowercase hex with the leading zero bytes dropped, keeping at least one
    /// byte, so a serial encoded with a sign byte compares equal to one without.
    /// </remarks>
    internal static string Hex(ReadOnlySpan<byte> bytes)
    {
        var start = 0;
        // The loop stops one byte early, so an all-zero serial keeps one byte: 00 00 gives "00".
        while (start < bytes.Length - 1 && bytes[start] == 0)
            start++;
        return Convert.ToHexString(bytes[start..]).ToLowerInvariant();
    }

    static DateTimeOffset? Time(Tlv element)
    {
        // UTCTime (tag 0x17) has a two-digit year; anything else is read as
        // GeneralizedTime.
        var text = System.Text.Encoding.ASCII.GetString(element.Value.Span);
        // Two-digit years are parsed by the invariant calendar's two-digit-year rule.
        var layout = element.Tag == 0x17 ? "yyMMddHHmmss'Z'" : "yyyyMMddHHmmss'Z'";

        return DateTimeOffset.TryParseExact(
            text, layout, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out var value)
            ? value
            : null;
    }

    /// <param name="issuer">Otherwise the subject of the same certificate.</param>
    internal static ReadOnlyMemory<byte>? CertName(byte[] der, bool issuer)
    {
        // An empty or broken buffer gives a default Tlv, whose empty value makes the next lookup
        // return null.
        var cert = Children(der).FirstOrDefault();
        if (Children(cert.Value).FirstOrDefault() is not { Raw.IsEmpty: false } tbs)
            return null;

        var fields = Children(tbs.Value);
        // The explicit version field.
        if (fields.Count > 0 && fields[0].Tag == 0xa0)
            fields.RemoveAt(0);

        // serial, signature, issuer, validity, subject, ...
        return fields.Count < 6 ? null : issuer ? fields[2].Raw : fields[4].Raw;
    }

    // Splits a buffer into its consecutive DER elements, stopping at the first
    // one whose length does not fit.
    internal static List<Tlv> Children(ReadOnlyMemory<byte> buffer)
    {
        var all = buffer.Span;
        var result = new List<Tlv>();
        var offset = 0;

        // Two bytes are the least a tag and short length need.
        while (offset + 2 <= all.Length)
        {
            var tag = all[offset];
            int length = all[offset + 1];
            var headerLength = 2;

            if ((length & 0x80) != 0)
            {
                var octets = length & 0x7f;
                // Lengths over four octets are refused so the value fits an int.
                if (octets is < 1 or > 4 || offset + 2 + octets > all.Length)
                    return result;

                length = 0;
                for (var i = 0; i < octets; i++)
                    length = (length << 8) | all[offset + 2 + i];
                headerLength = 2 + octets;
            }

            // A declared length longer than the buffer ends the split; the elements read so far
            // are kept.
            if (length < 0 || offset + headerLength + length > all.Length)
                return result;

            // Raw and Value are slices of the buffer, not copies.
            result.Add(new Tlv(
                tag,
                buffer.Slice(offset, headerLength + length),
                buffer.Slice(offset + headerLength, length)));
            offset += headerLength + length;
        }

        return result;
    }

    static ReadOnlySpan<byte> FirstRaw(ReadOnlyMemory<byte> value) =>
        Children(value).FirstOrDefault().Raw.Span;

    internal readonly record struct Tlv(byte Tag, ReadOnlyMemory<byte> Raw, ReadOnlyMemory<byte> Value);

    /// <remarks>
    /// Only distribution points on this host are taken.
    /// </remarks>
    public const string CrlHost = "crl.issuer.example";

    public static Uri DistributionPoint(byte[] certDer)
    {
        ArgumentNullException.ThrowIfNull(certDer);
        // The first http URI, as a [6] general name, within 64 bytes after the
        // CRL Distribution Points OID.
        ReadOnlySpan<byte> oid = [0x06, 0x03, 0x55, 0x1D, 0x1F];
        // The search is over the raw bytes, so the first place these bytes occur is used even
        // outside the extension.
        var at = certDer.AsSpan().IndexOf(oid);
        if (at < 0)
            return null;

        var start = at + oid.Length;
        for (var i = start; i + 2 < certDer.Length && i < start + 64; i++)
        {
            // 0x86 is the context tag [6] of a uniformResourceIdentifier general name.
            if (certDer[i] != 0x86)
                continue;
            var length = certDer[i + 1];
            // Only short-form lengths, under 128 bytes, are read.
            if (length >= 0x80 || i + 2 + length > certDer.Length)
                continue;
            var text = System.Text.Encoding.ASCII.GetString(certDer, i + 2, length);
            // A URI on another host is skipped and the search carries on.
            if (text.StartsWith("http", StringComparison.Ordinal) &&
                Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
                string.Equals(uri.Host, CrlHost, StringComparison.OrdinalIgnoreCase))
                return uri;
        }

        return null;
    }
}
