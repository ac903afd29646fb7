/*
 * Tests the portal client services over HTTP against the fixture's portal. Covered are citizen
 * sign-in and sign-out with a session file, the handling of a 401, profile caching, certificates,
 * organizations, children, dashboard figures, token enrollment, digest PDF signing and the address
 * override. Each test builds its own provider with fx.Services and signs in through the fixture
 * when it needs a session. It then reads the portal's shared State to see what the client received
 * or sent. Any changes a test makes to State are undone in finally blocks or only add entries of
 * its own, such as a unique token serial.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Auth;
using velsaRa.Domain.Org;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Infrastructure.Auth;
using Xunit;

namespace velsaRa.Tests.Portal;

[Collection(PortalCollection.Name)]
public sealed class PortalServicesTests(PortalFixture fx)
{
    [Fact]
    public async Task Sign_in_keeps_the_session_across_restarts_and_sign_out_ends_it_at_the_portal()
    {
        // A fresh session file lets the test open more WebSessionStore instances over the same
        // path, which shows that the session survives a restart.
        var path = PortalFixture.SessionPath();
        using var sp = fx.Services(s => s.AddSingleton(new WebSessionStore(path)));
        var store = sp.GetRequiredService<IWebSessionStore>();
        var changes = new List<WebSession?>();
        // Every Changed event is recorded, so the exact order of sign-in and then sign-out can be
        // checked.
        store.Changed += (_, s) => changes.Add(s);
        var before = fx.Portal.State.SignInCount;

        var auth = sp.GetRequiredService<ICitizenAuthService>();
        var challenge = await auth.StartAsync(fx.NationalId);
        // The challenge code shown to the person is exactly five digits.
        Assert.Matches("^[0-9]{5}$", challenge.Value.Code);
        var session = (await auth.WaitAsync(challenge.Value.SessionId)).Value;

        Assert.Equal(fx.Portal.State.Seed.Person.FullName, session.FullName);
        Assert.Equal(session, store.Current);
        // A separate store over the same file reads back the same session.
        Assert.Equal(session, new WebSessionStore(path).Current);
        // Each sign-in adds exactly one to the portal's sign-in count.
        Assert.Equal(before + 1, fx.Portal.State.SignInCount);

        await auth.LogoutAsync();
        Assert.Null(store.Current);
        Assert.Null(new WebSessionStore(path).Current);
        // Exactly two notifications arrive: the new session, then null at sign-out.
        Assert.Equal(new WebSession?[] { session, null }, changes);
        // Sign-out also ends the token at the portal, not only in the local store.
        Assert.DoesNotContain(session.Token!, fx.Portal.State.Sessions.Keys);
        // With no stored session, a profile request now fails as Unauthorized.
        Assert.Equal(ApiErrorCode.Unauthorized, (await sp.GetRequiredService<IUserProfileService>().GetMeAsync()).Error.Code);
    }

    [Fact]
    public async Task Unknown_national_id_is_refused()
    {
        using var sp = fx.Services();
        // The portal does not know this national id, so the start step is refused with NotFound
        // and the message citizen_not_found.
        var start = await sp.GetRequiredService<ICitizenAuthService>().StartAsync("ZZ00000000");
        Assert.Equal(ApiErrorCode.NotFound, start.Error.Code);
        Assert.Equal("citizen_not_found", start.Error.Message);
    }

    [Fact]
    public async Task A_401_on_a_session_route_clears_the_session_but_an_unverified_signature_does_not()
    {
        using var sp = fx.Services();
        var store = sp.GetRequiredService<IWebSessionStore>();
        await fx.SignInAsync(sp);

        // With the signing certificate revoked, the portal refuses digest signing with a
        // verification error. Unlike a 401, that refusal must leave the stored session in place.
        fx.Portal.State.SignCertificate.IsRevoked = true;
        try
        {
            // Random 32 bytes are enough as the digest here, because the portal refuses before any
            // signing happens.
            var start = await sp.GetRequiredService<IPdfDigestSigningService>().StartAsync(RandomNumberGenerator.GetBytes(32), "a.pdf", null);
            Assert.Equal("pdf_signature_unverified", start.Error.Message);
            Assert.NotNull(store.Current);
        }
        finally
        {
            // The revoked flag is restored in finally, because the other tests in the collection
            // share SignCertificate.
            fx.Portal.State.SignCertificate.IsRevoked = false;
        }

        var token = store.Current!.Token!;
        // Removing the token from the portal's sessions makes the next request on a session route
        // answer 401. The client must then clear its stored session.
        lock (fx.Portal.State.Gate) fx.Portal.State.Sessions.Remove(token);
        var orgs = await sp.GetRequiredService<IOrgService>().ListAsync("mn");
        Assert.Equal(ApiErrorCode.Unauthorized, orgs.Error.Code);
        Assert.Null(store.Current);
    }

    [Fact]
    public async Task Profile_is_the_signed_in_persons_and_is_fetched_once_per_session()
    {
        using var sp = fx.Services();
        await fx.SignInAsync(sp);
        var profiles = sp.GetRequiredService<IUserProfileService>();

        var me = (await profiles.GetMeAsync()).Value;
        var seed = fx.Portal.State.Seed;
        Assert.Equal((seed.Person.FullName, seed.Person.NationalId, seed.Person.RegNumber, seed.Person.KycLevel, "active"),
            (me.FullName, me.NationalId, me.RegNumber, me.KycLevel, me.Status));
        // The profile's organization is the first seeded organization.
        Assert.Equal(seed.Organizations[0].Etsi, me.Organization?.Etsi);
        // A second call returns the very same object, which shows the profile is cached for the
        // session.
        Assert.Same(me, (await profiles.GetMeAsync()).Value);

        // Clearing the identity cache forces a new fetch, which returns a different instance.
        sp.GetRequiredService<ISessionIdentityCache>().Clear();
        Assert.NotSame(me, (await profiles.GetMeAsync()).Value);
    }

    [Fact]
    public async Task Certificates_list_what_the_portal_issued()
    {
        using var sp = fx.Services();
        await fx.SignInAsync(sp);

        var list = (await sp.GetRequiredService<ICitizenCertificateService>().ListAsync()).Value.Certificates;

        // There is exactly one SIGN certificate that is not on a token. Its base64 value decodes
        // to a certificate whose serial equals the listed hex serial, ignoring letter case.
        var sign = Assert.Single(list, c => c.Type == "SIGN" && !c.IsToken);
        Assert.True(sign.IsValid);
        Assert.False(sign.IsRevoked);
        using var cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(sign.CertValueB64));
        Assert.Equal(sign.SerialNumber, Convert.ToHexString(cert.SerialNumberBytes.Span), ignoreCase: true);
        Assert.Contains(list, c => c.Type == "AUTH" && !c.IsToken);
    }

    [Fact]
    public async Task Organizations_come_in_the_asked_language_with_their_role()
    {
        using var sp = fx.Services();
        await fx.SignInAsync(sp);

        var orgs = (await sp.GetRequiredService<IOrgService>().ListAsync("en")).Value;

        // Asking for en returns the English organization name, and the roles map to OrgRole
        // values.
        Assert.Equal(new OrgListItem("NTRMN-1234567", "Khan Trade LLC", OrgRole.Admin), orgs[0]);
        Assert.Equal(OrgRole.Member, orgs[1].Role);
    }

    [Fact]
    public async Task Children_and_dashboard_figures_come_from_the_session()
    {
        using var sp = fx.Services();
        await fx.SignInAsync(sp);

        var children = (await sp.GetRequiredService<IGuardianService>().ListChildrenAsync()).Value;
        // The children match the seed in order, compared by registration number, registration flag
        // and certificate end.
        Assert.Equal(fx.Portal.State.Seed.Children.Select(c => (c.RegNo, c.Registered, c.CertNotAfter)),
            children.Select(c => (c.RegNo, c.Registered, c.CertNotAfter)));

        var dashboard = (await sp.GetRequiredService<IDashboardService>().GetAsync()).Value;
        Assert.Equal(fx.Portal.State.SignInCount, dashboard.LoginCount);
        // The last login time must match the last recorded sign-in to within one second.
        Assert.Equal(fx.Portal.State.SignIns[^1], dashboard.LastLoginAt!.Value, TimeSpan.FromSeconds(1));
        Assert.Contains(dashboard.Devices, d => d is { Platform: "windows", Status: "ACTIVE" });
    }

    [Fact]
    public async Task Enrollment_binds_the_check_value_and_issues_certificates_for_the_CSR_keys()
    {
        using var sp = fx.Services();
        await fx.SignInAsync(sp);
        var enrollment = sp.GetRequiredService<ITokenEnrollmentService>();
        using var authKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var signKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // A random serial keeps this token apart from tokens that earlier tests or runs enrolled
        // against the same portal state.
        var serial = "T" + Guid.NewGuid().ToString("N")[..10];
        var csrs = new TokenCsrPair(Csr(authKey), Csr(signKey), serial, "eID", "NTRMN-7654321");

        // A token issued earlier in the same scope is forecast as superseded.
        await IssueAsync(enrollment, csrs with { TokenSerial = serial + "-old" });
        // DryRunAsync lists the serials that the new enrollment would supersede.
        Assert.Contains(serial + "-old", await enrollment.DryRunAsync(csrs));

        var session = await enrollment.StartAsync(csrs);
        // The session's verification code equals TokenVerificationCode.From over the two CSRs,
        // which ties the code to these keys.
        Assert.Equal(TokenVerificationCode.From(csrs.Auth, csrs.Sign), session.VerificationCode);
        await enrollment.WaitForIssuanceAsync(session.SessionId);
        var issued = await enrollment.ResultAsync(session.SessionId);

        // Each issued certificate carries exactly the public key of its CSR, compared as
        // SubjectPublicKeyInfo bytes.
        Assert.Equal(authKey.ExportSubjectPublicKeyInfo(), PublicKeyOf(issued.Auth.Der));
        Assert.Equal(signKey.ExportSubjectPublicKeyInfo(), PublicKeyOf(issued.Sign.Der));
        Assert.Equal("NTRMN-7654321", issued.Organization?.Etsi);
        // The returned chain consists of the portal CA certificate alone.
        Assert.Equal(fx.Portal.State.Ca.Certificate.RawData, Assert.Single(issued.Chain));
    }

    [Fact]
    public async Task Digest_signing_returns_the_signature_and_the_signers_certificate_and_registers()
    {
        using var sp = fx.Services();
        await fx.SignInAsync(sp);
        var signing = sp.GetRequiredService<IPdfDigestSigningService>();
        // A SHA-256 hash of random data gives a 32-byte digest to be signed.
        var dtbs = SHA256.HashData(RandomNumberGenerator.GetBytes(64));

        var started = (await signing.StartAsync(dtbs, "contract.pdf", null)).Value;
        // The verification code equals DigestVerificationCode.FromDtbs over the same digest, so
        // the digest alone determines it.
        Assert.Equal(DigestVerificationCode.FromDtbs(dtbs), started.Vc);
        // In this setup a single poll already returns the finished state.
        var status = (await signing.PollAsync(started.SessionId)).Value;

        Assert.Equal(DigestSignState.Complete, status.State);
        Assert.Equal(fx.Portal.State.SignCertificate.Certificate.RawData, status.SignerCert);
        Assert.NotEmpty(status.Signature!);

        // This string has 64 hex characters, the length of a SHA-256 value written in hex. It is
        // used for all four hash fields.
        var hash = new string('a', 64);
        var registered = await signing.RegisterAsync(new PdfSignatureRegistration(
            started.SessionId, "doc-1", [0x30, 0x00], 1, [], "contract.pdf", hash, hash, hash, hash));
        Assert.True(registered.IsSuccess);
        // The portal records the registration under the signing session's id.
        Assert.Contains(fx.Portal.State.Registrations, r => r.GetProperty("sessionId").GetString() == started.SessionId.ToString());
    }

    [Fact]
    public async Task The_saved_address_override_moves_requests_to_its_origin()
    {
        // The configured address has nothing listening; the override points at the portal.
        var deadUrl = $"http://127.0.0.1:{Loopback.FreePort()}";
        // Without an override, every request goes to the dead address and fails with Transport.
        using var plain = fx.Services(baseUrl: deadUrl);
        Assert.Equal(ApiErrorCode.Transport, (await plain.GetRequiredService<ICitizenAuthService>().StartAsync(fx.NationalId)).Error.Code);

        // With an override pointing at the portal, requests go to the override's origin even
        // though the configured address is dead.
        using var sp = fx.Services(s => s.AddSingleton<IPortalAddressOverride>(new FixedAddress(new Uri(fx.Portal.BaseUrl))), deadUrl);
        await fx.SignInAsync(sp);
        Assert.True((await sp.GetRequiredService<IUserProfileService>().GetMeAsync()).IsSuccess);
    }

    /// <summary>
    /// The override always returns the Uri it was built with.
    /// </summary>
    private sealed record FixedAddress(Uri? Current) : IPortalAddressOverride;

    /// <summary>
    /// Builds a PKCS#10 request signed with the key, so the certificate the portal issues certifies
    /// that key.
    /// </summary>
    private static byte[] Csr(ECDsa key) =>
        new CertificateRequest("CN=token key", key, HashAlgorithmName.SHA256).CreateSigningRequest();

    /// <summary>
    /// Returns the certificate's SubjectPublicKeyInfo, so it can be compared byte for byte with the
    /// key's own export.
    /// </summary>
    private static byte[] PublicKeyOf(byte[] der)
    {
        using var cert = X509CertificateLoader.LoadCertificate(der);
        return cert.PublicKey.ExportSubjectPublicKeyInfo();
    }

    /// <summary>
    /// Runs one whole enrollment in order: start it, wait until the portal has issued, then fetch
    /// the result.
    /// </summary>
    private static async Task<TokenIssuedCertificates> IssueAsync(ITokenEnrollmentService enrollment, TokenCsrPair csrs)
    {
        var session = await enrollment.StartAsync(csrs);
        await enrollment.WaitForIssuanceAsync(session.SessionId);
        return await enrollment.ResultAsync(session.SessionId);
    }
}
