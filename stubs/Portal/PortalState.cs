// Stand-in for the eID portal (stubs/Portal): the portal's memory — the person, organizations and
// children from portal-seed.json, sign-ins, sessions, devices, enrollments, digest signings and
// every certificate the stand-in CA issued. Nothing is persisted.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace velsaRa.Stubs.Portal;

public sealed record SeedPerson(string UserId, string NationalId, string? RegNumber, string FullName, string Status, int KycLevel);
public sealed record SeedOrg(string Etsi, string Role, Dictionary<string, string> Name)
{
    public string NameIn(string? lang) => Name.TryGetValue(lang ?? "mn", out var n) ? n : Name.Values.First();
}
public sealed record SeedChild(string Etsi, string RegNo, string Name, string BirthDate, bool Registered, DateTimeOffset? CertNotAfter);
public sealed record PortalSeed(SeedPerson Person, List<SeedOrg> Organizations, List<SeedChild> Children);

/// <summary>A certificate the stand-in CA issued. Token certificates carry the token serial and scope.</summary>
public sealed class IssuedCertificate(X509Certificate2 cert, string type, string? tokenSerial, string? onBehalfOf)
{
    public X509Certificate2 Certificate { get; } = cert;
    public string Type { get; } = type;
    public string? TokenSerial { get; } = tokenSerial;
    public string? OnBehalfOf { get; } = onBehalfOf;
    public bool IsToken => TokenSerial is not null;
    public bool IsRevoked { get; set; }
    public string SerialHex => Convert.ToHexString(Certificate.SerialNumberBytes.Span).ToLowerInvariant();
}

public sealed record Device(string Id, string Platform, DateTimeOffset CreatedAt)
{
    public string Status { get; set; } = "ACTIVE";
}

public sealed record LoginAttempt(string SessionId, string Code, DateTimeOffset ExpiresAt)
{
    public string? Token { get; set; }
    public string Platform { get; init; } = "windows";
}

public sealed record Enrollment(string Id, CertificateRequest Auth, CertificateRequest Sign, byte[] AuthDer, byte[] SignDer,
    string? TokenSerial, string? TokenLabel, string? OnBehalfOf, DateTimeOffset ExpiresAt)
{
    public IssuedCertificate? IssuedAuth { get; set; }
    public IssuedCertificate? IssuedSign { get; set; }
}

public sealed record DigestSession(Guid Id, byte[] Dtbs, string FileName, string? OnBehalfOf, DateTimeOffset ExpiresAt)
{
    public byte[]? Signature { get; set; }
}

public sealed class PortalState : IDisposable
{
    public const string CookieName = "velsara_session";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly ECDsa _signKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly ECDsa _authKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    public PortalState(PortalSeed seed)
    {
        Seed = seed;
        var subject = Subject(null);
        SignCertificate = new IssuedCertificate(Ca.Issue(new PublicKey(_signKey), subject, X509KeyUsageFlags.NonRepudiation, TimeSpan.FromDays(365 * 3)), "SIGN", null, null);
        Issued.Add(new IssuedCertificate(Ca.Issue(new PublicKey(_authKey), subject, X509KeyUsageFlags.DigitalSignature, TimeSpan.FromDays(365 * 3)), "AUTH", null, null));
        Issued.Add(SignCertificate);
    }

    public static PortalState Load(string? seedPath = null)
    {
        seedPath ??= Path.Combine(AppContext.BaseDirectory, "portal-seed.json");
        return new PortalState(JsonSerializer.Deserialize<PortalSeed>(File.ReadAllText(seedPath), Json)!);
    }

    public object Gate { get; } = new();
    public PortalSeed Seed { get; }
    public PortalCa Ca { get; } = new();
    /// <summary>The person's remote signing certificate; its key stays here and signs the digests.</summary>
    public IssuedCertificate SignCertificate { get; }
    /// <summary>Everything the CA issued, remote and token certificates alike.</summary>
    public List<IssuedCertificate> Issued { get; } = [];
    /// <summary>Approved sign-ins, oldest first.</summary>
    public List<DateTimeOffset> SignIns { get; } = [];
    public List<Device> Devices { get; } = [];
    public Dictionary<string, LoginAttempt> Logins { get; } = [];
    /// <summary>Live portal sessions: cookie value → device id.</summary>
    public Dictionary<string, string> Sessions { get; } = [];
    public Dictionary<string, Enrollment> Enrollments { get; } = [];
    public Dictionary<Guid, DigestSession> Digests { get; } = [];
    public List<JsonElement> Registrations { get; } = [];

    public int SignInCount { get { lock (Gate) return SignIns.Count; } }

    /// <summary>Forgets every session, as the real portal does when one expires.</summary>
    public void DropSessions() { lock (Gate) Sessions.Clear(); }

    /// <summary>The person's name; an organization certificate also names the organization.</summary>
    public X500DistinguishedName Subject(string? onBehalfOf)
    {
        var b = new X500DistinguishedNameBuilder();
        b.AddCommonName(Seed.Person.FullName);
        b.Add("2.5.4.5", Seed.Person.NationalId, System.Formats.Asn1.UniversalTagNumber.PrintableString);
        if (onBehalfOf is not null && Org(onBehalfOf) is { } org) b.AddOrganizationName(org.NameIn("en"));
        b.AddCountryOrRegion("MN");
        return b.Build();
    }

    public SeedOrg? Org(string etsi) => Seed.Organizations.FirstOrDefault(o => o.Etsi == etsi);

    /// <summary>The signature over a 32-byte digest with the person's held key, IEEE P1363 (r||s).</summary>
    public byte[] SignDigest(byte[] digest) => _signKey.SignHash(digest);

    public void Dispose()
    {
        _signKey.Dispose();
        _authKey.Dispose();
        Ca.Dispose();
    }
}
