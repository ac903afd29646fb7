// Stand-in for the eID portal (web backend, /api/v1/...). It is not the real portal: an ASP.NET Core
// minimal API on 127.0.0.1 that serves the paths the desktop client calls, with its own CA, a key it
// holds for the seeded person, and in-memory sessions. Sign-in and phone approvals are granted at once.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace velsaRa.Stubs.Portal;

/// <summary>The running stand-in portal: its base URL and its memory.</summary>
public sealed class PortalServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private PortalServer(WebApplication app, PortalState state, string baseUrl)
    {
        _app = app;
        State = state;
        BaseUrl = baseUrl;
    }

    /// <summary>e.g. http://127.0.0.1:41234 (no trailing slash).</summary>
    public string BaseUrl { get; }
    public PortalState State { get; }

    /// <summary>Starts on a free loopback port (or the given --urls) and returns once it listens.</summary>
    public static async Task<PortalServer> StartAsync(string[]? args = null, string? seedPath = null)
    {
        var builder = WebApplication.CreateSlimBuilder(args ?? []);
        if (args is null || !args.Any(a => a.StartsWith("--urls", StringComparison.Ordinal)))
            builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var state = PortalState.Load(seedPath);
        var app = builder.Build();
        Map(app, state);
        await app.StartAsync().ConfigureAwait(false);
        var url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new PortalServer(app, state, url.TrimEnd('/'));
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync().ConfigureAwait(false);
        await _app.DisposeAsync().ConfigureAwait(false);
        State.Dispose();
    }

    private static IResult Error(int status, string code) => Results.Json(new { error = code }, statusCode: status);

    private static string? Str(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static string? Token(HttpContext c) =>
        c.Request.Cookies.TryGetValue(PortalState.CookieName, out var t) ? t
        : c.Request.Headers.Authorization.ToString() is { } a && a.StartsWith("Bearer ", StringComparison.Ordinal) ? a[7..] : null;

    private static string Iso(DateTimeOffset t) => t.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

    private static void Map(WebApplication app, PortalState s)
    {
        // Every session route answers 401 without a live session (cookie, or the same token as Bearer).
        bool SignedIn(HttpContext c) => Token(c) is { } t && s.Sessions.ContainsKey(t);

        // --- sign-in (phone-approval pattern) -------------------------------------------------
        app.MapPost("/api/v1/desktop/auth/start", (JsonElement body) =>
        {
            var id = Str(body, "nationalId")?.Trim();
            if (string.IsNullOrEmpty(id)) return Error(400, "national_id_required");
            if (!string.Equals(id, s.Seed.Person.NationalId, StringComparison.OrdinalIgnoreCase)) return Error(404, "citizen_not_found");
            var attempt = new LoginAttempt(Guid.NewGuid().ToString("D"), RandomNumberGenerator.GetInt32(100000).ToString("D5"),
                DateTimeOffset.UtcNow.AddMinutes(3)) { Platform = Str(body, "platform") ?? "windows" };
            lock (s.Gate) s.Logins[attempt.SessionId] = attempt;
            return Results.Json(new { sessionId = attempt.SessionId, code = attempt.Code, expiresAt = Iso(attempt.ExpiresAt) });
        });

        app.MapPost("/api/v1/desktop/auth/status", (JsonElement body, HttpContext c) =>
        {
            LoginAttempt? a;
            lock (s.Gate)
            {
                if (!s.Logins.TryGetValue(Str(body, "sessionId") ?? "", out a)) return Error(404, "auth_session_not_found");
                if (a.Token is null)
                {
                    // Approved on the phone at once: open the portal session and count the sign-in.
                    if (DateTimeOffset.UtcNow > a.ExpiresAt)
                        return Results.Json(new { state = "COMPLETE", endResult = "EXPIRED" });
                    a.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
                    var device = new Device(Guid.NewGuid().ToString("D"), a.Platform, DateTimeOffset.UtcNow);
                    s.Devices.Add(device);
                    s.Sessions[a.Token] = device.Id;
                    s.SignIns.Add(DateTimeOffset.UtcNow);
                }
            }
            c.Response.Cookies.Append(PortalState.CookieName, a.Token, new CookieOptions { HttpOnly = true, Path = "/" });
            var p = s.Seed.Person;
            return Results.Json(new
            {
                state = "COMPLETE", endResult = "OK", code = a.Code,
                session = new { token = a.Token, userId = p.UserId, fullName = p.FullName, nationalId = p.NationalId },
            });
        });

        app.MapPost("/api/v1/desktop/auth/logout", (HttpContext c) =>
        {
            if (Token(c) is { } t)
                lock (s.Gate)
                    if (s.Sessions.Remove(t, out var deviceId) && s.Devices.Find(d => d.Id == deviceId) is { } d)
                        d.Status = "LOGGED_OUT";
            c.Response.Cookies.Delete(PortalState.CookieName);
            return Results.NoContent();
        });

        // --- the signed-in person -------------------------------------------------------------
        app.MapGet("/api/v1/profile/me", (HttpContext c, string? lang) =>
        {
            if (!SignedIn(c)) return Error(401, "unauthorized");
            var p = s.Seed.Person;
            var org = s.Seed.Organizations.FirstOrDefault();
            return Results.Json(new
            {
                p.UserId, p.FullName, p.NationalId, p.RegNumber, p.Status, p.KycLevel,
                organization = org is null ? null : new { org.Etsi, name = org.NameIn(lang) },
            });
        });

        app.MapGet("/api/v1/profile/certificates", (HttpContext c) =>
        {
            if (!SignedIn(c)) return Error(401, "unauthorized");
            var now = DateTime.Now;
            lock (s.Gate)
                return Results.Json(new
                {
                    certificates = s.Issued.Select(i => new
                    {
                        serialNumber = i.SerialHex, type = i.Type, isToken = i.IsToken, isRevoked = i.IsRevoked,
                        isValid = !i.IsRevoked && i.Certificate.NotBefore <= now && now < i.Certificate.NotAfter,
                        certValueB64 = Convert.ToBase64String(i.Certificate.RawData),
                        notAfter = Iso(i.Certificate.NotAfter.ToUniversalTime()),
                        tokenSerial = i.TokenSerial,
                        organization = i.OnBehalfOf is { } e && s.Org(e) is { } o ? new { o.Etsi, name = o.NameIn("mn") } : null,
                    }).ToList(),
                });
        });

        app.MapGet("/api/v1/profile/organizations", (HttpContext c, string? lang) =>
            !SignedIn(c) ? Error(401, "unauthorized")
                : Results.Json(new { organizations = s.Seed.Organizations.Select(o => new { o.Etsi, name = o.NameIn(lang), o.Role }) }));

        app.MapGet("/api/v1/profile/children", (HttpContext c) =>
            !SignedIn(c) ? Error(401, "unauthorized") : Results.Json(new { children = s.Seed.Children }));

        app.MapGet("/api/v1/profile/dashboard", (HttpContext c) =>
        {
            if (!SignedIn(c)) return Error(401, "unauthorized");
            lock (s.Gate)
                return Results.Json(new
                {
                    lastLoginAt = s.SignIns.Count > 0 ? Iso(s.SignIns[^1]) : null,
                    loginCount = s.SignIns.Count,
                    devices = s.Devices.Select(d => new { d.Id, d.Platform, d.Status, createdAt = Iso(d.CreatedAt) }).ToList(),
                });
        });

        MapEnrollment(app, s, SignedIn);
        MapDigest(app, s, SignedIn);
    }

    // --- token certificate enrollment: cert/start (dry run or real) → cert/status → cert/result ---
    private static void MapEnrollment(WebApplication app, PortalState s, Func<HttpContext, bool> signedIn)
    {
        app.MapPost("/api/v1/desktop/token/cert/start", (JsonElement body, HttpContext c) =>
        {
            if (!signedIn(c)) return Error(401, "unauthorized");
            byte[] authDer, signDer;
            CertificateRequest auth, sign;
            try
            {
                authDer = Convert.FromBase64String(Str(body, "csrAuthB64") ?? "");
                signDer = Convert.FromBase64String(Str(body, "csrSignB64") ?? "");
                auth = CertificateRequest.LoadSigningRequest(authDer, HashAlgorithmName.SHA256);
                sign = CertificateRequest.LoadSigningRequest(signDer, HashAlgorithmName.SHA256);
            }
            catch (Exception e) when (e is FormatException or CryptographicException)
            {
                return Error(400, "csr_invalid");
            }
            var serial = Str(body, "tokenSerial");
            var onBehalfOf = Str(body, "onBehalfOf");
            if (onBehalfOf is not null && s.Org(onBehalfOf) is null) return Error(403, "not_represented");

            lock (s.Gate)
            {
                var live = s.Issued.Where(i => i.IsToken && !i.IsRevoked).ToList();
                // A token keeps one scope: a token holding live certificates for another scope is refused.
                if (live.Any(i => i.TokenSerial == serial && i.OnBehalfOf != onBehalfOf)) return Error(409, "token_scope_change");
                // The person's live tokens of the same scope are superseded (revoked) once the new ones are issued.
                var supersedes = live.Where(i => i.OnBehalfOf == onBehalfOf).Select(i => i.TokenSerial!).Distinct()
                    .Select(t => new { tokenSerial = t }).ToList();
                if (body.TryGetProperty("dryRun", out var dry) && dry.ValueKind == JsonValueKind.True)
                    return Results.Json(new { dryRun = true, supersedes });

                var e = new Enrollment(Guid.NewGuid().ToString("D"), auth, sign, authDer, signDer, serial,
                    Str(body, "tokenLabel"), onBehalfOf, DateTimeOffset.UtcNow.AddMinutes(10));
                s.Enrollments[e.Id] = e;
                return Results.Json(new
                {
                    sessionId = e.Id,
                    vc = new { value = CheckValue(authDer, signDer) },
                    csrAuthSha256 = Convert.ToHexString(SHA256.HashData(authDer)).ToLowerInvariant(),
                    csrSignSha256 = Convert.ToHexString(SHA256.HashData(signDer)).ToLowerInvariant(),
                    expiresAt = Iso(e.ExpiresAt),
                    supersedes,
                });
            }
        });

        app.MapPost("/api/v1/desktop/token/cert/status", (JsonElement body, HttpContext c) =>
        {
            if (!signedIn(c)) return Error(401, "unauthorized");
            lock (s.Gate)
            {
                if (!s.Enrollments.TryGetValue(Str(body, "sessionId") ?? "", out var e)) return Error(404, "session_not_found");
                if (e.IssuedAuth is null)
                {
                    // Approved on the phone at once: issue both certificates for the CSRs' own keys.
                    foreach (var old in s.Issued.Where(i => i.IsToken && !i.IsRevoked && i.OnBehalfOf == e.OnBehalfOf))
                        old.IsRevoked = true;
                    var subject = s.Subject(e.OnBehalfOf);
                    var life = TimeSpan.FromDays(365 * 3);
                    e.IssuedAuth = new IssuedCertificate(s.Ca.Issue(e.Auth.PublicKey, subject, X509KeyUsageFlags.DigitalSignature, life), "AUTH", e.TokenSerial ?? "", e.OnBehalfOf);
                    e.IssuedSign = new IssuedCertificate(s.Ca.Issue(e.Sign.PublicKey, subject, X509KeyUsageFlags.NonRepudiation, life), "SIGN", e.TokenSerial ?? "", e.OnBehalfOf);
                    s.Issued.Add(e.IssuedAuth);
                    s.Issued.Add(e.IssuedSign);
                }
                return Results.Json(new { state = "COMPLETE", endResult = "OK", tokenCertificate = new { status = "ISSUED" } });
            }
        });

        app.MapPost("/api/v1/desktop/token/cert/result", (JsonElement body, HttpContext c) =>
        {
            if (!signedIn(c)) return Error(401, "unauthorized");
            lock (s.Gate)
            {
                if (!s.Enrollments.TryGetValue(Str(body, "sessionId") ?? "", out var e)) return Error(404, "session_not_found");
                if (e.IssuedAuth is null || e.IssuedSign is null) return Error(409, "not_issued");
                object Cert(IssuedCertificate i) => new
                {
                    certificatePem = i.Certificate.ExportCertificatePem(), serialHex = i.SerialHex,
                    notAfter = Iso(i.Certificate.NotAfter.ToUniversalTime()),
                };
                var org = e.OnBehalfOf is { } etsi ? s.Org(etsi) : null;
                return Results.Json(new
                {
                    auth = Cert(e.IssuedAuth), sign = Cert(e.IssuedSign), chainPem = new[] { s.Ca.CertificatePem },
                    organization = org is null ? null : new { org.Etsi, name = org.NameIn("mn") },
                });
            }
        });
    }

    /// <summary>The 5-digit check-value both screens show: SHA-256 over the two CSR hashes, low 24 bits mod 100000.</summary>
    private static string CheckValue(byte[] csrAuth, byte[] csrSign)
    {
        var h = SHA256.HashData(SHA256.HashData([.. SHA256.HashData(csrAuth), .. SHA256.HashData(csrSign)]));
        return ((h[29] << 16 | h[30] << 8 | h[31]) % 100000).ToString("D5");
    }

    // --- remote PDF digest signing: start → status → register ----------------------------------
    private static void MapDigest(WebApplication app, PortalState s, Func<HttpContext, bool> signedIn)
    {
        app.MapPost("/api/v1/desktop/pdf/digest/start", (JsonElement body, HttpContext c) =>
        {
            if (!signedIn(c)) return Error(401, "unauthorized");
            byte[] dtbs;
            try { dtbs = Convert.FromBase64String(Str(body, "dtbs") ?? ""); }
            catch (FormatException) { return Error(400, "dtbs_invalid"); }
            if (dtbs.Length != 32) return Error(400, "dtbs_invalid");
            var onBehalfOf = Str(body, "onBehalfOf");
            if (onBehalfOf is not null && s.Org(onBehalfOf) is null)
                return Results.Json(new { error = "representation_revoked", errorCode = "REPRESENTATION_REVOKED" }, statusCode: 403);
            // A signature made with a revoked certificate would not verify: the portal refuses it,
            // while the session itself stays valid.
            if (s.SignCertificate.IsRevoked) return Error(401, "pdf_signature_unverified");
            var d = new DigestSession(Guid.NewGuid(), dtbs, Str(body, "fileName") ?? "document.pdf", onBehalfOf, DateTimeOffset.UtcNow.AddMinutes(3));
            lock (s.Gate) s.Digests[d.Id] = d;
            var h = SHA256.HashData(dtbs);
            return Results.Json(new { sessionId = d.Id, vc = ((h[29] << 16 | h[30] << 8 | h[31]) % 100000).ToString("D5"), expiresAt = Iso(d.ExpiresAt) });
        });

        app.MapPost("/api/v1/desktop/pdf/digest/status", (JsonElement body, HttpContext c) =>
        {
            if (!signedIn(c)) return Error(401, "unauthorized");
            DigestSession? d;
            lock (s.Gate)
                if (!Guid.TryParse(Str(body, "sessionId"), out var id) || !s.Digests.TryGetValue(id, out d)) return Error(404, "pdf_session_not_found");
            // Approved on the phone at once: sign the digest with the person's held key.
            d.Signature ??= s.SignDigest(d.Dtbs);
            return Results.Json(new
            {
                state = "COMPLETE", endResult = "OK", signature = Convert.ToBase64String(d.Signature),
                signatureAlgorithm = "ecdsa-with-SHA256", signerCert = Convert.ToBase64String(s.SignCertificate.Certificate.RawData),
            });
        });

        app.MapPost("/api/v1/desktop/pdf/digest/register", (JsonElement body, HttpContext c) =>
        {
            if (!signedIn(c)) return Error(401, "login_required");
            if (Str(body, "sessionId") is { } sid)
                lock (s.Gate)
                    if (!Guid.TryParse(sid, out var id) || !s.Digests.TryGetValue(id, out var d) || d.Signature is null)
                        return Error(404, "pdf_session_not_found");
            try
            {
                if (Convert.FromBase64String(Str(body, "cms") ?? "").Length == 0 || Str(body, "docID") is null) return Error(400, "invalid_body");
            }
            catch (FormatException) { return Error(400, "invalid_body"); }
            lock (s.Gate) s.Registrations.Add(body.Clone());
            return Results.NoContent();
        });
    }
}
