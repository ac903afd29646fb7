/*
 * Builds a DER-encoded PKCS#10 certification request for a P-256 public key, with signing left to
 * a caller-supplied function, and provides P-256 key and signature helpers. BuildP256 encodes the
 * request info, hashes it with SHA-256, passes the digest to the signer and wraps the result.
 * Small encoders emit the DER tag, length and value pieces. EcP256 verifies raw signatures,
 * extracts an uncompressed point from a certificate and strips a DER wrapper from a point.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace velsaRa.Domain.Tokens.Eid;

public static class EidCsr
{
    private static readonly byte[] OidEcPublicKey = { 42, 134, 72, 206, 61, 2, 1 };
    private static readonly byte[] OidP256 = { 42, 134, 72, 206, 61, 3, 1, 7 };
    private static readonly byte[] OidEcdsaWithSha256 = { 42, 134, 72, 206, 61, 4, 3, 2 };

    public static byte[] BuildP256(byte[] publicPoint, Func<byte[], byte[]> signer)
    {
        ArgumentNullException.ThrowIfNull(publicPoint);
        ArgumentNullException.ThrowIfNull(signer);
        // 65 bytes with a leading 4 is the uncompressed form: the prefix, then a 32-byte X, then a
        // 32-byte Y.
        if (publicPoint.Length != 65 || publicPoint[0] != 4)
        {
            throw new ArgumentException("Uncompressed P-256 point expected.", nameof(publicPoint));
        }

        byte[] info = CertificationRequestInfo(publicPoint);
        // The signer gets the 32-byte digest, not the data. It may return raw r||s, which is
        // exactly 64 bytes and is converted to DER here, or any other byte array, which is used as
        // is.
        byte[] raw = signer(SHA256.HashData(info));
        byte[] signature = raw.Length == 64 ? EcdsaSigDer(raw) : raw;
        byte[] algorithm = Sequence(Oid(OidEcdsaWithSha256));
        return Sequence(info.Concat(algorithm).Concat(BitString(signature)).ToArray());
    }

    internal static byte[] CertificationRequestInfo(byte[] publicPoint)
    {
        byte[] version = { 0x02, 0x01, 0x00 };
        // The subject is an empty SEQUENCE and the attributes are an empty [0] field, so the
        // request carries only the key.
        byte[] subject = Sequence(Array.Empty<byte>());
        byte[] spki = Sequence(Oid(OidEcPublicKey).Concat(Oid(OidP256)).ToArray());
        byte[] publicKeyInfo = Sequence(spki.Concat(BitString(publicPoint)).ToArray());
        byte[] attributes = new byte[] { 0xA0, 0x00 };
        return Sequence(version.Concat(subject).Concat(publicKeyInfo).Concat(attributes).ToArray());
    }

    public static byte[] EcdsaSigDer(byte[] rs)
    {
        ArgumentNullException.ThrowIfNull(rs);
        // rs must hold at least 64 bytes, or AsSpan throws. The first 32 bytes are r and the next
        // 32 are s.
        byte[] r = Integer(rs.AsSpan(0, 32));
        byte[] s = Integer(rs.AsSpan(32, 32));
        return Sequence(r.Concat(s).ToArray());
    }

    /// <summary>
    /// Makes an unsigned big-endian value a minimal DER INTEGER. Leading zeros are dropped, zero
    /// becomes a single 0 byte, and a 0 is prepended when the top bit is set so the value stays
    /// positive; for example, 80 01 encodes as 02 02 00 80 01.
    /// </summary>
    private static byte[] Integer(ReadOnlySpan<byte> unsigned)
    {
        byte[] body = unsigned.ToArray().SkipWhile(b => b == 0).ToArray();
        if (body.Length == 0)
        {
            body = new byte[] { 0 };
        }

        if ((body[0] & 0x80) != 0)
        {
            body = new byte[] { 0 }.Concat(body).ToArray();
        }

        return new byte[] { 0x02 }.Concat(Length(body.Length)).Concat(body).ToArray();
    }

    private static byte[] Oid(byte[] oid) => new byte[] { 0x06 }.Concat(Length(oid.Length)).Concat(oid).ToArray();

    private static byte[] Sequence(byte[] content) => new byte[] { 0x30 }.Concat(Length(content.Length)).Concat(content).ToArray();

    private static byte[] BitString(byte[] bytes)
    {
        List<byte> data = new() { 0x03 };
        data.AddRange(Length(bytes.Length + 1));
        data.Add(0);
        data.AddRange(bytes);
        return data.ToArray();
    }

    /// <summary>
    /// Short form below 128, otherwise 0x81 to 0x83 followed by one to three big-endian bytes; for
    /// example, 300 gives 82 01 2C.
    /// </summary>
    private static byte[] Length(int n)
    {
        if (n < 128)
        {
            return new byte[] { (byte)n };
        }

        if (n <= 0xFF)
        {
            return new byte[] { 0x81, (byte)n };
        }

        if (n <= 0xFFFF)
        {
            return new byte[] { 0x82, (byte)(n >> 8), (byte)(n & 0xFF) };
        }

        return new byte[] { 0x83, (byte)(n >> 16), (byte)((n >> 8) & 0xFF), (byte)(n & 0xFF) };
    }
}

public static class EcP256
{
    /// <summary>Verifies a raw r||s P-256 signature over a prehashed SHA-256 digest.</summary>
    public static bool Verify(byte[] point, byte[] digest, byte[] rawSignature)
    {
        if (point == null || point.Length != 65 || point[0] != 4 || digest == null || digest.Length != 32 || rawSignature == null || rawSignature.Length != 64)
        {
            return false;
        }

        try
        {
            // Point bytes 1 to 32 become X and 33 to 64 become Y. The 64-byte signature goes
            // straight to VerifyHash, which by default takes the r||s fixed-field form.
            ECParameters parameters = new()
            {
                Curve = ECCurve.NamedCurves.nistP256,
                Q = new ECPoint { X = point[1..33], Y = point[33..65] }
            };
            using ECDsa ecdsa = ECDsa.Create(parameters);
            return ecdsa.VerifyHash(digest, rawSignature);
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    public static byte[] PublicPoint(byte[] certificateDer)
    {
        try
        {
            using X509Certificate2 certificate = new(certificateDer);
            using ECDsa ecdsa = certificate.GetECDsaPublicKey();
            if (ecdsa == null)
            {
                return null;
            }

            ECPoint q = ecdsa.ExportParameters(false).Q;
            // A certificate without an EC key, DER that cannot be parsed, or coordinates that are
            // not 32 bytes each all yield null.
            if (q.X is not { Length: 32 } || q.Y is not { Length: 32 })
            {
                return null;
            }

            return new byte[] { 4 }.Concat(q.X).Concat(q.Y).ToArray();
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    public static byte[] UnwrapEcPoint(byte[] buffer)
    {
        ArgumentNullException.ThrowIfNull(buffer);
        // A leading 0x04 is read as a DER OCTET STRING tag, and its content is returned for a
        // short length or a 0x81 length. If the header does not fit the buffer, the input comes
        // back unchanged.
        if (buffer.Length > 2 && buffer[0] == 0x04)
        {
            byte length = buffer[1];
            if (length < 128 && buffer.Length >= 2 + length)
            {
                return buffer[2..(2 + length)];
            }

            if (length == 0x81 && buffer.Length > 2)
            {
                byte longLength = buffer[2];
                if (buffer.Length >= 3 + longLength)
                {
                    return buffer[3..(3 + longLength)];
                }
            }
        }

        return buffer;
    }
}
