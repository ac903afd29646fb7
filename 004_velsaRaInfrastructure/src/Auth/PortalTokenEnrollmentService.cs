using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Infrastructure.Http;
using Microsoft.Extensions.Logging;

namespace velsaRa.Infrastructure.Auth;

/// <summary>
/// Token certificate enrollment against the portal's desktop API: cert/start ->
/// cert/status -> cert/result.
///
/// All requests share the HttpClient's Bearer, which is set up outside this class.
///
/// The portal contract is camelCase on the wire. The request and response records name each
/// property explicitly so the contract is readable here.
/// </summary>
public sealed class PortalTokenEnrollmentService : ITokenEnrollmentService
{
    private const string StartPath = "/api/v1/desktop/token/cert/start";
    private const string StatusPath = "/api/v1/desktop/token/cert/status";
    private const string ResultPath = "/api/v1/desktop/token/cert/result";

    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(600);
    private static readonly TimeSpan MaxRetryAfter = TimeSpan.FromSeconds(60);

    /// <summary>Consecutive transient failures tolerated while polling /status.</summary>
    private const int MaxPollRetries = 5;

    /// <summary>Attempts at /result before a transient failure is surfaced.</summary>
    private const int MaxResultAttempts = 5;

    /// <summary>
    /// Web defaults make property matching case-insensitive on read, and WhenWritingNull leaves
    /// unset optional fields out of request bodies.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly HttpClient _http;
    private readonly ILogger<PortalTokenEnrollmentService> _logger;

    public PortalTokenEnrollmentService(HttpClient http, ILogger<PortalTokenEnrollmentService> logger)
    {
        _http = http;
        _logger = logger;
    }

    /// <summary>Always enabled.</summary>
    public bool IsEnabled => true;

    /// <summary>The portal's forecast of which token serials the enrollment would supersede, asked
    /// before anything is started. Obtaining the answer changes nothing.</summary>
    public async Task<IReadOnlyList<string>> DryRunAsync(TokenCsrPair csrs, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(csrs);

        var answer = await PostAsync<DryRunResponse>(StartPath, Body(csrs, dryRun: true), ct)
            .ConfigureAwait(false);

        // An answer without the dry-run flag is not a forecast.
        if (answer.DryRun != true) throw new PortalException(200, "invalid_response");

        return SupersededSerials(answer.Supersedes);
    }

    /// <summary>Start with both CSRs of the token. The portal echoes the check-value and the CSR hashes,
    /// so a session that does not belong to this token is refused here, before any polling.</summary>
    public async Task<TokenEnrollmentSession> StartAsync(
        TokenCsrPair csrs,
        IReadOnlyList<string>? warned = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(csrs);

        var response = await PostAsync<StartResponse>(StartPath, Body(csrs, dryRun: false), ct)
            .ConfigureAwait(false);

        var expectedVc = TokenVerificationCode.From(csrs.Auth, csrs.Sign);

        // A session whose check-value or echoed CSR hashes do not match this token is not ours.
        var vcValue = VcValue(response.Vc);
        // A missing echoed CSR hash is tolerated. A present one must equal the lowercase hex
        // SHA-256 of the CSR bytes sent, compared case-insensitively. The check-value is always
        // required.
        if (string.IsNullOrEmpty(response.SessionId) ||
            vcValue != expectedVc ||
            (response.CsrAuthSha256 is not null && response.CsrAuthSha256.ToLowerInvariant() != Sha256Hex(csrs.Auth)) ||
            (response.CsrSignSha256 is not null && response.CsrSignSha256.ToLowerInvariant() != Sha256Hex(csrs.Sign)))
        {
            throw new TokenEnrollmentException(TokenEnrollmentFailure.SessionBinding);
        }

        var supersedes = SupersededSerials(response.Supersedes);
        // Order matters to SequenceEqual, so the same serials in another order are logged as a
        // difference too.
        if (warned is not null && !supersedes.SequenceEqual(warned))
        {
            // The portal's answer at start is final; a difference from the dry run is only logged.
            _logger.LogInformation("cert/start supersedes [{Start}] differs from the dry run [{DryRun}]",
                string.Join(",", supersedes), string.Join(",", warned));
        }

        // Both values are non-null here because the check above refuses an empty session id, and a
        // null check-value cannot equal the expected one.
        return new TokenEnrollmentSession(response.SessionId!, vcValue!, response.ExpiresAt, supersedes);
    }

    /// <summary>
    /// Empty label and on-behalf-of are sent as null so WhenWritingNull omits them. dryRun appears
    /// on the wire only when true, so a real start carries no dryRun field.
    /// </summary>
    private static StartRequest Body(TokenCsrPair csrs, bool dryRun) =>
        new(Convert.ToBase64String(csrs.Auth),
            Convert.ToBase64String(csrs.Sign),
            csrs.TokenSerial,
            string.IsNullOrEmpty(csrs.TokenLabel) ? null : csrs.TokenLabel,
            string.IsNullOrEmpty(csrs.OnBehalfOf) ? null : csrs.OnBehalfOf,
            dryRun ? true : null);

    /// <summary>The check-value as sent: either a bare string or an object with a string <c>value</c>.
    /// Anything else comes out null and fails StartAsync's comparison.</summary>
    private static string? VcValue(JsonElement? vc)
    {
        // A JSON null arrives as a JsonElement of kind Null rather than a missing value. It falls
        // through to the default arm and yields null as well.
        if (vc is not { } element) return null;

        return element.ValueKind switch
        {
            JsonValueKind.Object when element.TryGetProperty("value", out var value)
                                      && value.ValueKind == JsonValueKind.String =>
                value.GetString(),
            JsonValueKind.String => element.GetString(),
            _ => null
        };
    }

    /// <summary>Polls /status until the issuance is terminal. Returns normally only when issued; a refusal
    /// throws a TokenEnrollmentException. Transient failures back off and keep polling, up to
    /// MaxPollRetries in a row. The caller's cancellation is honoured.</summary>
    public async Task WaitForIssuanceAsync(string sessionId, CancellationToken ct = default)
    {
        var deadline = DateTimeOffset.UtcNow + PollTimeout;
        var failures = 0;

        // The deadline covers the whole wait, backoffs included. Reaching it gives status 0
        // "timeout", which is distinct from the caller's cancellation.
        while (DateTimeOffset.UtcNow < deadline)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                var status = await PostAsync<StatusResponse>(StatusPath, new SessionRequest(sessionId), ct)
                    .ConfigureAwait(false);

                // Progress resets the count: only consecutive failures are limited.
                failures = 0;

                var cert = new TokenCertStatus(status.State, status.EndResult, status.TokenCertificate?.Status,
                    status.TokenCertificate?.ErrorCode);

                if (!cert.IsTerminal)
                {
                    await Task.Delay(PollInterval, ct).ConfigureAwait(false);
                    continue;
                }

                if (cert.IsIssued) return;

                // The failure code is passed as non-null here. When it is not a known refusal, a
                // generic Refused still carries the raw code.
                throw TokenEnrollmentException.Refusal(cert.FailureCode!)
                    ?? new TokenEnrollmentException(TokenEnrollmentFailure.Refused, cert.FailureCode);
            }
            catch (PortalException ex) when (ex.IsTransient)
            {
                failures++;
                if (failures > MaxPollRetries) throw;

                // Backoff doubles per consecutive failure and is capped at 8 s: failures 1..5 wait
                // 1, 2, 4, 8 and 8 seconds. The sixth failure in a row rethrows before this line
                // is reached.
                var wait = TimeSpan.FromSeconds(Math.Min(8, 1 << (failures - 1)));
                // A 429's Retry-After replaces the backoff only when it is no longer than
                // MaxRetryAfter; a longer one is ignored and the capped backoff is used instead.
                if (ex.Status == 429 && ex.RetryAfter is { } retryAfter && retryAfter <= MaxRetryAfter)
                {
                    wait = retryAfter;
                }

                await Task.Delay(wait, ct).ConfigureAwait(false);
            }
        }

        throw new PortalException(0, "timeout");
    }

    /// <summary>Fetches the issued certificates. Transport failures and 503 are retried with capped
    /// backoff, honouring a 503's Retry-After up to MaxRetryAfter.</summary>
    public async Task<TokenIssuedCertificates> ResultAsync(string sessionId, CancellationToken ct = default)
    {
        for (var attempt = 1; ; attempt++)
        {
            ct.ThrowIfCancellationRequested();

            // For attempts 1..4 this gives 1, 2, 4 and 8 seconds, and the 8 s cap holds for any
            // later attempt.
            var backoff = TimeSpan.FromSeconds(Math.Min(8, 1 << (attempt - 1)));

            try
            {
                var response = await PostAsync<ResultResponse>(ResultPath, new SessionRequest(sessionId), ct)
                    .ConfigureAwait(false);
                return Map(response);
            }
            catch (PortalException ex) when (attempt < MaxResultAttempts
                                             && (ex.Status is 0 or 503))
            {
                var wait = ex.Status == 503 ? ex.RetryAfter ?? backoff : backoff;

                // A requested wait beyond MaxRetryAfter is not honoured by sleeping; the 503 is
                // surfaced to the caller instead.
                if (wait > MaxRetryAfter) throw;

                _logger.LogInformation("token cert result {Status} — retry {Attempt} in {Wait}",
                    ex.Status, attempt + 1, wait);
                // A 503 may ask for less than a second, or zero. The wait is floored at one second
                // so the retry does not hammer the portal.
                await Task.Delay(wait < TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : wait, ct)
                    .ConfigureAwait(false);
            }
        }
    }

    private static TokenIssuedCertificates Map(ResultResponse response)
    {
        // Both certificates are required; a missing one is an invalid response.
        var auth = response.Auth?.CertificatePem is { } authPem
            ? Pem.Der(authPem).FirstOrDefault()
            : null;
        var sign = response.Sign?.CertificatePem is { } signPem
            ? Pem.Der(signPem).FirstOrDefault()
            : null;

        if (auth is null || sign is null)
        {
            throw new PortalException(200, "invalid_response");
        }

        var authCert = new TokenIssuedCertificate(auth, response.Auth!.SerialHex, response.Auth.NotAfter);
        var signCert = new TokenIssuedCertificate(sign, response.Sign!.SerialHex, response.Sign.NotAfter);

        var chain = Chain(response.ChainPem);

        // An organization without an ETSI identifier is treated as absent.
        var org = response.Organization is { Etsi: { Length: > 0 } etsi } o
            ? new TokenOrganization(etsi, o.Name ?? string.Empty)
            : null;

        return new TokenIssuedCertificates(authCert, signCert, chain, org);
    }

    /// <summary>The issuer chain next to the certificates: either one PEM string or an array of PEM
    /// strings. Anything else yields an empty chain.</summary>
    private static IReadOnlyList<byte[]> Chain(JsonElement? chain)
    {
        return chain switch
        {
            { ValueKind: JsonValueKind.String } text => Pem.Der(text.GetString() ?? string.Empty),
            { ValueKind: JsonValueKind.Array } array =>
                array.EnumerateArray()
                    .Where(element => element.ValueKind == JsonValueKind.String)
                    .SelectMany(element => Pem.Der(element.GetString() ?? string.Empty))
                    .ToList(),
            _ => Array.Empty<byte[]>()
        };
    }

    private async Task<T> PostAsync<T>(string path, object body, CancellationToken ct)
    {
        HttpResponseMessage response;
        try
        {
            response = await _http.PostAsJsonAsync(path, body, Json, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
        {
            _logger.LogWarning("Token cert {Path}: network error ({Type})", path, ex.GetType().Name);
            throw new PortalException(0, "network");
        }

        using (response)
        {
            var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            var status = (int)response.StatusCode;

            if (status >= 400)
            {
                var code = ErrorCode(text);
                // A 409 whose error code is a known refusal becomes a TokenEnrollmentException.
                // Any other 409 stays a plain PortalException carrying its code.
                if (status == 409 && TokenEnrollmentException.Refusal(code, text) is { } refusal)
                {
                    throw refusal;
                }

                // The body's error code wins. Without one, a 429 is labelled rate_limited and
                // anything else http_<status>, for example http_502. Retry-After is carried along
                // for the polling and result retries.
                throw new PortalException(status, code ?? (status == 429 ? "rate_limited" : $"http_{status}"),
                    PollRetry.RetryAfterOf(response));
            }

            try
            {
                var value = JsonSerializer.Deserialize<T>(text, Json);
                if (value is null)
                {
                    // A body of literal null deserializes to null and is refused like malformed
                    // JSON.
                    throw new PortalException(status, "invalid_response");
                }

                return value;
            }
            catch (JsonException)
            {
                throw new PortalException(status, "invalid_response");
            }
        }
    }

    private static string? ErrorCode(string body)
    {
        // An empty body gives no code, so the caller falls back to rate_limited or http_<status>.
        if (string.IsNullOrEmpty(body)) return null;

        try
        {
            // error wins, else code.
            var parsed = JsonSerializer.Deserialize<ErrorBody>(body, Json);
            // An empty error string is treated as absent, and the lookup does not then fall back
            // to code.
            var code = parsed?.Error ?? parsed?.Code;
            return string.IsNullOrEmpty(code) ? null : code;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Lowercase hex to match StartAsync's comparison, which lowercases the portal's echoed hash.
    /// </summary>
    internal static string Sha256Hex(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    /// <summary>The serials the portal will supersede: supersedes[].tokenSerial, trimmed, empty ones
    /// skipped. A body without a supersedes array yields none.</summary>
    internal static IReadOnlyList<string> SupersededSerials(JsonElement? supersedes)
    {
        if (supersedes is not { ValueKind: JsonValueKind.Array } array)
        {
            return [];
        }

        var serials = new List<string>();
        foreach (var entry in array.EnumerateArray())
        {
            // Entries that are not objects, or whose tokenSerial is not a string, are skipped
            // silently. Duplicates are kept as sent.
            if (entry.ValueKind == JsonValueKind.Object
                && entry.TryGetProperty("tokenSerial", out var serial)
                && serial.ValueKind == JsonValueKind.String)
            {
                var value = serial.GetString()?.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    serials.Add(value);
                }
            }
        }

        return serials;
    }

    private sealed record StartRequest(
        [property: JsonPropertyName("csrAuthB64")] string CsrAuthB64,
        [property: JsonPropertyName("csrSignB64")] string CsrSignB64,
        [property: JsonPropertyName("tokenSerial")] string? TokenSerial,
        [property: JsonPropertyName("tokenLabel")] string? TokenLabel,
        [property: JsonPropertyName("onBehalfOf")] string? OnBehalfOf,
        [property: JsonPropertyName("dryRun")] bool? DryRun);

    private sealed record SessionRequest([property: JsonPropertyName("sessionId")] string SessionId);

    internal sealed record StartResponse(
        [property: JsonPropertyName("sessionId")] string? SessionId,
        [property: JsonPropertyName("vc")] JsonElement? Vc,
        [property: JsonPropertyName("csrAuthSha256")] string? CsrAuthSha256,
        [property: JsonPropertyName("csrSignSha256")] string? CsrSignSha256,
        [property: JsonPropertyName("expiresAt")] string? ExpiresAt,
        [property: JsonPropertyName("supersedes")] JsonElement? Supersedes = null);

    internal sealed record DryRunResponse(
        [property: JsonPropertyName("dryRun")] bool? DryRun,
        [property: JsonPropertyName("supersedes")] JsonElement? Supersedes);

    internal sealed record StatusResponse(
        [property: JsonPropertyName("state")] string? State,
        [property: JsonPropertyName("endResult")] string? EndResult,
        [property: JsonPropertyName("tokenCertificate")] CertStatus? TokenCertificate);

    internal sealed record CertStatus(
        [property: JsonPropertyName("status")] string? Status,
        [property: JsonPropertyName("errorCode")] string? ErrorCode);

    internal sealed record ResultResponse(
        [property: JsonPropertyName("auth")] Issued? Auth,
        [property: JsonPropertyName("sign")] Issued? Sign,
        [property: JsonPropertyName("chainPem")] JsonElement? ChainPem,
        [property: JsonPropertyName("organization")] Org? Organization);

    /// <summary>The organization as the portal sends it: etsi + name; other fields are ignored.</summary>
    internal sealed record Org(
        [property: JsonPropertyName("etsi")] string? Etsi,
        [property: JsonPropertyName("name")] string? Name);

    internal sealed record Issued(
        [property: JsonPropertyName("certificatePem")] string? CertificatePem,
        [property: JsonPropertyName("serialHex")] string? SerialHex,
        [property: JsonPropertyName("notAfter")] string? NotAfter);

    /// <summary>The portal's error body: {error} or {code}.</summary>
    internal sealed record ErrorBody(
        [property: JsonPropertyName("error")] string? Error,
        [property: JsonPropertyName("code")] string? Code);
}
