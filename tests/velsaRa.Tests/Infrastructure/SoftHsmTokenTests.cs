/*
 * Exercises the generic PKCS#11 path against SoftHSM2. softhsm2-util initialises a temporary token
 * and imports an EC key into it; then the app's ITokenRegistry discovers the token, opens a
 * session with a wrong and then a right PIN, stores a certificate, lists objects, and signs both a
 * PDF and a raw digest. The native module gets its configuration only through the SOFTHSM2_CONF
 * environment variable, set for the child utility through ProcessStartInfo and for this process
 * through libc setenv. Each test instance gets its own temp directory, deleted on dispose.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens;

namespace velsaRa.Tests.Infrastructure;

/// <summary>The generic PKCS#11 path over SoftHSM2 (the PKCS#11 host stand-in), as TokenOptions configures it.</summary>
[Collection("DemoMode")]
public sealed class SoftHsmTokenTests : IDisposable
{
    /// <summary>
    /// The first existing library path among the common install locations, or null when SoftHSM2 is
    /// missing; the test turns null into a failure with an install hint.
    /// </summary>
    private static readonly string? Module = new[]
    {
        "/usr/lib/softhsm/libsofthsm2.so", "/usr/lib/x86_64-linux-gnu/softhsm/libsofthsm2.so",
    }.FirstOrDefault(File.Exists);

    // Pkcs11Interop loads "libdl", which glibc 2.34+ ships only as libdl.so.2.
    static SoftHsmTokenTests() => NativeLibrary.SetDllImportResolver(typeof(Net.Pkcs11Interop.Common.CKR).Assembly,
        (name, _, _) => name == "libdl" ? NativeLibrary.Load("libdl.so.2") : IntPtr.Zero);

    private readonly string _dir = Directory.CreateTempSubdirectory("softhsm").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public async Task The_registry_finds_the_token_and_a_session_reads_and_signs()
    {
        Assert.True(Module is not null, "softhsm2 is not installed (apt-get install softhsm2)");
        var conf = Path.Combine(_dir, "softhsm2.conf");
        Directory.CreateDirectory(Path.Combine(_dir, "tokens"));
        // Token files go under this test's own directory, so a run never touches a shared token
        // store.
        File.WriteAllText(conf, $"directories.tokendir = {_dir}/tokens\nobjectstore.backend = file\nlog.level = ERROR\n");
        // Overwrite 1 replaces any value already set in the process.
        Assert.Equal(0, setenv("SOFTHSM2_CONF", conf, 1));   // the module reads the native environment
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The key is written out as a PKCS#8 PEM file for import, and the same in-memory key later
        // checks the token's signatures.
        File.WriteAllText(Path.Combine(_dir, "key.pem"), key.ExportPkcs8PrivateKeyPem());
        // --free takes the first uninitialised slot; the SO PIN and user PIN are test values.
        Util(conf, "--init-token", "--free", "--label", "velsaRa test", "--so-pin", "87654321", "--pin", "1234");
        Util(conf, "--import", Path.Combine(_dir, "key.pem"), "--token", "velsaRa test", "--label", "sign", "--id", "01", "--pin", "1234");

        // Demo mode is off and PKCS#11 is on with only this module path, so discovery reaches the
        // SoftHSM token.
        using var host = new InfraHost(demo: false, new() { ["Tokens:EnablePkcs11"] = "true", ["Tokens:ModulePaths:0"] = Module });
        var registry = host.Get<ITokenRegistry>();
        // Other tokens may be present on the machine, so the token is picked by label.
        var found = Assert.Single((await registry.DiscoverAllAsync()).Value, t => t.Info.Label == "velsaRa test");
        // Opening with a wrong PIN fails with the message pin_incorrect.
        Assert.Equal("pin_incorrect", (await registry.OpenAsync(found.Provider.Id, found.Info.Id, "0000")).Error.Message);

        await using var session = (await registry.OpenAsync(found.Provider.Id, found.Info.Id, "1234")).Value;
        Assert.True(session.IsLoggedIn);
        // A certificate for the imported key, marked non-repudiation, is stored under id 01 to
        // pair with the key.
        using var cert = new CertificateRequest("CN=Token Holder", key, HashAlgorithmName.SHA256)
        {
            CertificateExtensions = { new X509KeyUsageExtension(X509KeyUsageFlags.NonRepudiation, critical: true) },
        }.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        Assert.True((await session.ImportCertificateAsync(cert.RawData, "01", "sign")).IsSuccess);

        var objects = (await session.ListObjectsAsync()).Value;
        // The imported key is expected to list as a 256-bit EC private key that can sign.
        Assert.Contains(objects, o => o is { Kind: TokenObjectKind.PrivateKey, Id: "01", Algorithm: "EC", KeySizeBits: 256, CanSign: true });
        Assert.Equal(cert.RawData, (await session.ReadCertificateAsync(Assert.Single(objects, o => o.Kind == TokenObjectKind.Certificate).Id)).Value);

        // The PDF signer works on the already open session and signs InfraHost.Pdf.
        var signed = await host.Get<ITokenPdfSigner>().SignAsync(session, new TokenPdfSignRequest(InfraHost.Pdf, "a.pdf"));
        Assert.True(signed.IsSuccess, signed.IsFailure ? signed.Error.Message : null);
        var digest = SHA256.HashData("x"u8);
        // Raw signing of a SHA-256 digest with PreHashed, checked against the original key.
        Assert.True(key.VerifyHash(digest, (await session.SignAsync("01", digest, SigningAlg.PreHashed)).Value));
    }

    private static void Util(string conf, params string[] args)
    {
        // Both streams are redirected so their text can serve as the failure message.
        var start = new ProcessStartInfo("softhsm2-util") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["SOFTHSM2_CONF"] = conf;
        using var process = Process.Start(start)!;
        // The output is read in full before WaitForExit and combined for the assertion message.
        var error = process.StandardError.ReadToEnd() + process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error);
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int setenv(string name, string value, int overwrite);
}
