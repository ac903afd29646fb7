/*
 * Runs IEidTokenService as registered with demo mode on, so calls reach the demo card rather than
 * hardware. One test checks the card's starting state. The other walks the full issuance order:
 * PrepareIssuanceKeysAsync, CsrAsync for each key, CompleteIssuanceAsync, then SnapshotAsync and
 * SignTestAsync, with a throwaway EC CA signing the card's CSRs. The class shares the DemoMode
 * collection with SoftHsmTokenTests, so xUnit runs them one after another.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Infrastructure.Demo;

namespace velsaRa.Tests.Infrastructure;

/// <summary>The eID token service as registered, with demo mode on: the demo card answers.</summary>
[Collection("DemoMode")]
public sealed class DemoCardTests : IDisposable
{
    private const string Serial = DemoToken.Serial;
    /// <summary>
    /// Each test instance builds its own host and disposes it in Dispose.
    /// </summary>
    private readonly InfraHost _host = new(demo: true);
    private readonly IEidTokenService _tokens;

    public DemoCardTests() => _tokens = _host.Get<IEidTokenService>();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task Snapshot_shows_the_demo_card_with_its_certificates_and_counters()
    {
        var snapshot = await _tokens.SnapshotAsync();

        Assert.True(_tokens.IsAvailable);
        Assert.Equal(Serial, Assert.Single(snapshot.Tokens).Serial);
        // A fresh demo card has six PIN tries left out of six.
        Assert.Equal(new EidPinRetries(6, 6), snapshot.RetriesOf(Serial));
        // The primary key ids are the set that holds certificates.
        Assert.Equal(EidKeyPolicy.Primary, EidKeyPolicy.CertifiedSet(snapshot.ObjectsOf(Serial)));
    }

    [Fact]
    public async Task Issuance_stores_certificates_made_from_the_card_csrs_and_refuses_a_mismatch()
    {
        var plan = await _tokens.PrepareIssuanceKeysAsync(Serial, "1234");
        Assert.Equal(EidKeyPolicy.Staged, plan.Keys);   // the card already holds a pair: renewal
        // Both roles get new keys.
        Assert.Equal(EidKeyPolicy.Roles, plan.Generate);

        using var ca = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // Auth gets the digital signature usage and sign gets non-repudiation.
        var auth = await IssueAsync(ca, plan.Keys.Auth, X509KeyUsageFlags.DigitalSignature);
        var sign = await IssueAsync(ca, plan.Keys.Sign, X509KeyUsageFlags.NonRepudiation);

        // Handing over auth and sign in swapped order is expected to fail with
        // CertificateKeyMismatch.
        var mismatch = await Assert.ThrowsAsync<EidTokenException>(
            () => _tokens.CompleteIssuanceAsync(Serial, "1234", plan.Keys, sign, auth, "eID NEW"));
        Assert.Equal(EidTokenError.CertificateKeyMismatch, mismatch.Error);

        // After completion, the certificates sit under the primary ids even though the keys were
        // staged, and the token label is replaced.
        Assert.True(await _tokens.CompleteIssuanceAsync(Serial, "1234", plan.Keys, auth, sign, "eID NEW"));
        var snapshot = await _tokens.SnapshotAsync();
        Assert.Equal("eID NEW", snapshot.Tokens[0].Label);
        var certificates = snapshot.ObjectsOf(Serial).Where(o => o.Kind == EidObjectKind.Certificate).ToList();
        Assert.Equal([EidKeyPolicy.Primary.Auth, EidKeyPolicy.Primary.Sign], certificates.Select(c => c.Id));
        Assert.Equal([auth, sign], certificates.Select(c => c.Value));
        // The test signature uses the primary sign id, which now refers to the newly issued key.
        Assert.True(await _tokens.SignTestAsync(Serial, "1234", EidKeyPolicy.Primary.Sign));
    }

    /// <summary>A test CA certificate for the card's CSR; the CSR's own signature must verify.</summary>
    private async Task<byte[]> IssueAsync(ECDsa ca, byte[] keyId, X509KeyUsageFlags usage)
    {
        // LoadSigningRequest checks the CSR's own signature by default, so a CSR that does not
        // verify throws here.
        var csr = CertificateRequest.LoadSigningRequest(await _tokens.CsrAsync(Serial, "1234", keyId), HashAlgorithmName.SHA256);
        csr.CertificateExtensions.Add(new X509KeyUsageExtension(usage, critical: true));
        // Serial 1, 2, 3 with a one-year window; no CA certificate is ever built, only its key and
        // name are used.
        using var cert = csr.Create(new X500DistinguishedName("CN=Test CA"), X509SignatureGenerator.CreateForECDsa(ca),
            DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), [1, 2, 3]);
        return cert.RawData;
    }
}
