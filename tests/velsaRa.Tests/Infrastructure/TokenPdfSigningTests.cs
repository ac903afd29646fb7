/*
 * Checks, in demo mode, that the token PDF signer refuses to sign for an organization when the
 * session has no claimed role, and refuses any signing once the session is logged out.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Infrastructure.Demo;

namespace velsaRa.Tests.Infrastructure;

/// <summary>
/// The DemoMode collection keeps xUnit from running this test in parallel with the other tests that
/// share that collection.
/// </summary>
[Collection("DemoMode")]
public sealed class TokenPdfSigningTests : IDisposable
{
    private readonly InfraHost _host = new(demo: true);

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task The_token_signer_refuses_an_organization_without_a_role_and_a_session_without_login()
    {
        var opened = await _host.Get<ITokenRegistry>().OpenAsync("demo", DemoToken.Serial, "1234");
        await using var session = opened.Value;
        var signer = _host.Get<ITokenPdfSigner>();

        var noRole = await signer.SignAsync(session, new TokenPdfSignRequest(InfraHost.Pdf, "contract.pdf", OrgName: "Org"));
        Assert.Equal("claimed_role_unavailable", noRole.Error.Message);
        await session.LogoutAsync();
        Assert.Equal("pin_required", (await signer.SignAsync(session, new TokenPdfSignRequest(InfraHost.Pdf, "contract.pdf"))).Error.Message);
    }
}
