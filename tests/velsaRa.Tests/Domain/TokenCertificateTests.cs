/*
 * Tests for the token certificate helpers: serial normalization, token labels, PEM splitting,
 * certificate parsing with revocation lookup, and CRL checks against the pinned issuing CA.
 * SelfSigned builds throwaway EC certificates with a chosen subject, serial and optional CRL
 * distribution point, and it is internal so other test classes can reuse it. Revocation in Parse
 * is driven by a set of lowercase hex serials that the test passes in.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Tests.Domain;

public class TokenCertificateTests
{
    /// <summary>
    /// Signs with the same key it certifies but names CN=CA as issuer while the subject varies; the
    /// certificate is valid from a day ago for 30 days.
    /// </summary>
    internal static byte[] SelfSigned(string subject, byte[] serial, string? crl = null)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
        if (crl is not null)
            request.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension([crl]));
        var now = DateTimeOffset.UtcNow;
        using var cert = request.Create(new X500DistinguishedName("CN=CA"), X509SignatureGenerator.CreateForECDsa(key),
            now.AddDays(-1), now.AddDays(30), serial);
        return cert.RawData;
    }

    /// <summary>
    /// Hex is expected to read digit-only serials as decimal (1234 becomes 04d2), drop colons,
    /// lowercase, and keep an even length. So 00AbC gives 0abc and 0000 gives 00, while anything
    /// non-hex or blank gives null.
    /// </summary>
    [Theory]
    [InlineData("1234", "04d2")]          // digits only are decimal
    [InlineData("12:34", "1234")]
    [InlineData("00AbC", "0abc")]
    [InlineData("0000", "00")]
    [InlineData("xyz", null)]
    [InlineData("  ", null)]
    public void Serial_hex(string serial, string? hex) => Assert.Equal(hex, CertificateSerial.Hex(serial));

    /// <summary>
    /// A label is "eID · " followed by the uppercased initials of surname and given name, joined
    /// with a dot. A name starting with a non-letter adds no initial, and when no initials are left
    /// only eID remains.
    /// </summary>
    [Theory]
    [InlineData("Бат", "Болд", "eID · Б.Б")]
    [InlineData("bat", null, "eID · B")]
    [InlineData("1bat", " ", "eID")]
    public void Personal_label_from_initials(string? surname, string? given, string label)
        => Assert.Equal(label, TokenLabel.Personal(surname, given));

    [Fact]
    public void Label_for_issuer_prefers_organization_then_profile_then_certificates()
    {
        // The organization name has padding and a control character and is long enough that the
        // label must be cut to MaxBytes UTF-8 bytes while keeping its start.
        var org = TokenIssuer.For(new TokenOrganization("E1", "  Very long organization name ХХК\u0001 here  "));
        var label = TokenLabel.For(org, new PersonName("Бат", "Болд"), []);
        Assert.True(System.Text.Encoding.UTF8.GetByteCount(label) <= TokenLabel.MaxBytes);
        Assert.StartsWith("Very long organization name", label);
        Assert.Equal("eID · Б.Б", TokenLabel.For(TokenIssuer.Personal, new PersonName("Бат", "Болд"), []));
        // With no profile name, initials come from the SN and G attributes of a certificate that
        // parses; [1, 2, 3] is not a certificate and is skipped.
        var cert = SelfSigned("SN=Дорж, G=Сараа, CN=x", [1]);
        Assert.Equal("eID · Д.С", TokenLabel.For(TokenIssuer.Personal, null, [[1, 2, 3], cert]));
        // An empty PersonName and no certificates fall back to TokenLabel.Fallback.
        Assert.Equal(TokenLabel.Fallback, TokenLabel.For(TokenIssuer.Personal, new PersonName(), []));
    }

    [Fact]
    public void Pem_blocks_skip_unterminated_and_undecodable()
    {
        // Block A is complete and decodes to 1, 2. The stray END X has no BEGIN, B is terminated
        // but its body is not base64, and C has no END. So Blocks counts two blocks and Der
        // returns only A's bytes.
        var text = "junk\r\n-----BEGIN A-----\r\nAQI=\r\n-----END A-----\n-----END X-----\n" +
                   "-----BEGIN B-----\n!!\n-----END B-----\n-----BEGIN C-----\nAw==\n";
        Assert.Equal(2, Pem.Blocks(text).Count);
        Assert.Equal(new[] { new byte[] { 1, 2 } }, Pem.Der(text));
    }

    [Fact]
    public void Certificate_parse_reads_subject_serial_and_revocation()
    {
        // The leading zero byte of the serial is expected to drop, giving ab01, which is in the
        // revoked set.
        var der = SelfSigned("C=MN, SERIALNUMBER=PNO-1, SN=Бат, G=Болд, CN=БАТ Болд", [0x00, 0xAB, 0x01]);
        var c = EidTokenCertificate.Parse(new EidTokenObject(EidObjectKind.Certificate, [1], "l", "", der), new HashSet<string> { "ab01" })!;
        Assert.Equal(("Бат", "Болд", "PNO-1", "ab01", true, "01"), (c.Surname, c.GivenName, c.SubjectSerial, c.SerialHex, c.Revoked, c.KeyIdHex));
        Assert.False(c.IsValid(DateTimeOffset.UtcNow));
        // Two bytes that are not DER still give a certificate object, with the object's label as
        // its subject, and it is never valid.
        var broken = EidTokenCertificate.Parse(new EidTokenObject(EidObjectKind.Certificate, [2], "lbl", "", [1, 2]), new HashSet<string>())!;
        Assert.Equal(("lbl", false), (broken.Subject, broken.IsValid(DateTimeOffset.UtcNow)));
        // Only certificate objects parse; a public-key object gives null.
        Assert.Null(EidTokenCertificate.Parse(new EidTokenObject(EidObjectKind.PublicKey, [1], "l", "EC", der), new HashSet<string>()));
        // The platform's serial is hex already: digits-only hex stays as it is.
        var digits = SelfSigned("CN=x", [0x12, 0x34]);
        Assert.Equal("1234", CertificateSerial.OfCertificate(digits));
        // Revocation matches on that same hex form.
        Assert.True(EidTokenCertificate.Parse(new EidTokenObject(EidObjectKind.Certificate, [3], "l", "", digits), new HashSet<string> { "1234" })!.Revoked);
    }

    [Fact]
    public void Crl_reading_refuses_lists_not_signed_by_the_pinned_ca()
    {
        // Byte-equal issuer name and the right algorithm, but another key: the signature check refuses it.
        using var key = RSA.Create(2048);
        // The CRL uses the pinned CA's subject name but is signed by a fresh RSA key.
        using var pinned = X509CertificateLoader.LoadCertificate(TokenRevocation.IssuingCaDer);
        var builder = new CertificateRevocationListBuilder();
        builder.AddEntry([0x12, 0x34]);
        var crl = builder.Build(pinned.SubjectName, X509SignatureGenerator.CreateForRSA(key, RSASignaturePadding.Pkcs1), 1,
            DateTimeOffset.UtcNow.AddDays(1), HashAlgorithmName.SHA256,
            X509AuthorityKeyIdentifierExtension.CreateFromSubjectKeyIdentifier([1, 2, 3, 4]));
        // Verification gives null instead of a serial list for that CRL, for a truncated DER
        // sequence and for empty input.
        Assert.Null(TokenRevocation.VerifiedRevokedSerials(crl, DateTimeOffset.UtcNow));
        Assert.Null(TokenRevocation.VerifiedRevokedSerials([0x30, 0x03, 0x02, 0x01, 0x00], DateTimeOffset.UtcNow));
        Assert.Null(TokenRevocation.VerifiedRevokedSerials([], DateTimeOffset.UtcNow));
    }

    /// <summary>
    /// DistributionPoint is expected to return the CRL URL only when its host is the issuer host;
    /// any other host gives null.
    /// </summary>
    [Theory]
    [InlineData("http://crl.issuer.example/eid.crl", true)]
    [InlineData("http://crl.elsewhere.example/eid.crl", false)]
    public void Crl_distribution_point_only_on_the_issuer_host(string url, bool found)
        => Assert.Equal(found ? new Uri(url) : null, TokenRevocation.DistributionPoint(SelfSigned("CN=x", [5], url)));
}
