using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging.Abstractions;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.SignatureVerify;
using velsaRa.Infrastructure.Demo;
using velsaRa.Infrastructure.Pades;

namespace velsaRa.Tests.Infrastructure;

[Collection("DemoMode")]
public sealed class TokenPdfSigningTests : IDisposable
{
    private readonly InfraHost _host = new(demo: true);

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task A_pdf_is_signed_on_the_demo_card_through_the_registered_pades()
    {
        var opened = await _host.Get<ITokenRegistry>().OpenAsync("demo", DemoToken.Serial, "1234");
        await using var session = opened.Value;
        var signer = _host.Get<ITokenPdfSigner>();
        var pdf = InfraHost.Pdf;

        var signed = await signer.SignAsync(session, new TokenPdfSignRequest(pdf, "contract.pdf", VerifyPageFirst: true));

        Assert.True(signed.IsSuccess, signed.IsFailure ? signed.Error.Message : null);
        Assert.Equal(pdf, signed.Value.Pdf[..pdf.Length]);
        Assert.Equal(1, signed.Value.RevIndex);
        Assert.Equal([signed.Value.DocId], SignatureVerifyRules.RegistryDocIds(signed.Value.Pdf));
        Assert.Equal(PadesPlacementStatus.Placed, signed.Value.Placement!.Status);

        // On behalf of an organisation without a role is refused before the card is used.
        var noRole = await signer.SignAsync(session, new TokenPdfSignRequest(pdf, "contract.pdf", OrgName: "Org"));
        Assert.Equal("claimed_role_unavailable", noRole.Error.Message);
        await session.LogoutAsync();
        Assert.Equal("pin_required", (await signer.SignAsync(session, new TokenPdfSignRequest(pdf, "contract.pdf"))).Error.Message);
    }

    [Fact]
    public async Task Mock_pades_refuses_bad_input_state_and_signatures()
    {
        var mock = new MockEidPades(NullLogger<MockEidPades>.Instance);
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var cert = new CertificateRequest("CN=Signer", key, HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var options = new PadesPrepareOptions(cert.RawData, "a.pdf");

        Assert.Equal("PDF_INVALID", mock.Prepare("hello"u8.ToArray(), options).Error.Message);
        Assert.Equal("STATE_INVALID", mock.Prepare(InfraHost.Pdf, options with { SignerCert = [] }).Error.Message);
        Assert.Equal("PDF_INVALID", mock.Prepare(InfraHost.Pdf, options with { FileName = " " }).Error.Message);

        var prepared = mock.Prepare(InfraHost.Pdf, options).Value;
        Assert.Equal("STATE_INVALID", (await mock.CompleteAsync("{}"u8.ToArray(), new byte[64])).Error.Message);
        Assert.Equal("SIGNATURE_INVALID", (await mock.CompleteAsync(prepared.State, new byte[64])).Error.Message);
        var signature = key.SignHash(prepared.Dtbs, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        Assert.True((await mock.CompleteAsync(prepared.State, signature)).IsSuccess);
    }
}
