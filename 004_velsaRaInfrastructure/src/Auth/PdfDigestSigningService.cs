/*
 * Runs a remote PDF digest-signing session over HTTP. StartAsync posts a 32-byte digest and gets
 * back a session id. PollAsync asks for the session's state and turns the reply into a domain
 * status holding the decoded signature and certificate. RegisterAsync posts the finished CMS
 * together with hashes that describe the signed revision. All three public methods send through
 * one POST helper, which turns non-success statuses, cancellation, timeouts, bad JSON and network
 * errors into Result failures; error bodies are mapped to ApiError by status code, preferring a
 * code read from the body.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Infrastructure.Http;
using Microsoft.Extensions.Logging;

namespace velsaRa.Infrastructure.Auth;

/// <summary>
/// Remote client for the backend's stateful PDF digest-signing flow:
/// <c>start</c> with the digest to be signed → <c>status</c> poll → the caller
/// appends the CMS and <c>register</c>s the signed revision.
/// </summary>
public sealed class PdfDigestSigningService : IPdfDigestSigningService
{
    /// <summary>
    /// These paths are relative, so the injected HttpClient needs a BaseAddress for PostAsJsonAsync
    /// to resolve them.
    /// </summary>
    private const string StartPath = "/api/v1/desktop/pdf/digest/start";
    private const string StatusPath = "/api/v1/desktop/pdf/digest/status";
    private const string RegisterPath = "/api/v1/desktop/pdf/digest/register";

    /// <summary>
    /// PollAsync compares this with the failure's Message, which comes from the body code that
    /// MapErrorAsync resolves.
    /// </summary>
    private const string SessionNotFound = "pdf_session_not_found";
    /// <summary>
    /// This is public so callers can tell a registration refused for missing login apart from other
    /// failures.
    /// </summary>
    public const string RegisterUnauthorized = "register_unauthorized";

    /// <summary>
    /// Map compares these names exactly and case-sensitively against the backend's
    /// signatureAlgorithm; any other spelling is rejected.
    /// </summary>
    private const string RsaAlgorithm = "sha256WithRSAEncryption";
    private const string EcdsaAlgorithm = "ecdsa-with-SHA256";

    /// <summary>
    /// The Web defaults use camelCase and read property names case-insensitively. Dropping nulls
    /// when writing means optional fields such as onBehalfOf or pageSha256 are left out of the JSON
    /// entirely rather than sent as null.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions =
        new(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

    private readonly HttpClient _http;
    private readonly ILogger<PdfDigestSigningService> _logger;

    public PdfDigestSigningService(HttpClient http, ILogger<PdfDigestSigningService> logger)
    {
        _http = http;
        _logger = logger;
    }

    public async Task<Result<DigestSignSession>> StartAsync(
        byte[] dtbs, string fileName, string? onBehalfOf, CancellationToken ct = default)
    {
        // The DTBS has to be exactly the 32-byte digest of a padded PDF.
        if (dtbs is null || dtbs.Length != 32)
            return Result<DigestSignSession>.Failure(ApiError.BadRequest("dtbs_invalid"));

        // The flow is always "notification". A blank onBehalfOf becomes null, so JsonOptions
        // leaves it out of the request.
        var body = new StartRequest(
            Convert.ToBase64String(dtbs),
            PdfSigning.SanitizeFileName(fileName),
            string.IsNullOrWhiteSpace(onBehalfOf) ? null : onBehalfOf.Trim(),
            "notification");

        var response = await SendAsync<StartResponse>(StartPath, body, ct,
            readBody: true).ConfigureAwait(false);
        if (response.IsFailure) return Result<DigestSignSession>.Failure(response.Error);

        var dto = response.Value;
        // dto is null when the backend answers with an empty body, because SendAsync then returns
        // default.
        if (dto is null || !Guid.TryParse(dto.SessionId, out var id))
            return Result<DigestSignSession>.Failure(
                ApiError.Internal("Backend session id was not a UUID."));

        // A timestamp without an offset is taken as UTC. An unparseable or missing value gives no
        // expiry rather than failing the start.
        DateTimeOffset? expiresAt = DateTimeOffset.TryParse(
            dto.ExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed
            : null;

        // A missing vc becomes an empty string, so the session always carries a non-null value.
        return Result<DigestSignSession>.Success(new DigestSignSession(id, dto.Vc ?? string.Empty, expiresAt));
    }

    public Task<Result<DigestSignStatus>> PollAsync(
        Guid sessionId, CancellationToken ct = default)
    {
        // An empty id is rejected before any request is made.
        if (sessionId == Guid.Empty)
            return Task.FromResult(
                Result<DigestSignStatus>.Failure(ApiError.BadRequest("sessionId required.")));

        return PollRetry.RunAsync(
            async () =>
            {
                // Each time the delegate runs it sends a new status request for the same session.
                var response = await SendAsync<StatusResponse>(StatusPath,
                    new SessionRequest(sessionId.ToString("D")), ct,
                    readBody: true).ConfigureAwait(false);

                if (response.IsFailure)
                    // Once the backend purges the session the fixed answer is TIMEOUT.
                    return response.Error.Message == SessionNotFound
                        ? Result<DigestSignStatus>.Success(new DigestSignStatus(DigestSignState.Expired, "TIMEOUT"))
                        : Result<DigestSignStatus>.Failure(response.Error);

                // Any other failure is passed through unchanged, so PollRetry sees the original
                // ApiError, including any RetryAfter.
                return response.Value is null
                    ? Result<DigestSignStatus>.Failure(ApiError.Internal("Backend returned empty body."))
                    : Map(response.Value);
            },
            ct);
    }

    public async Task<Result> RegisterAsync(
        PdfSignatureRegistration registration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(registration);

        // With readBody false the body is never parsed, so the object type argument only fills the
        // generic slot.
        var response = await SendAsync<object>(RegisterPath,
            RegisterBody(registration), ct,
            readBody: false).ConfigureAwait(false);

        if (response.IsSuccess) return Result.Success();
        // A 401 status and a failure whose message is "login_required", which can come from
        // another status's body code, both collapse into RegisterUnauthorized.
        if (response.Error.Code == ApiErrorCode.Unauthorized || response.Error.Message == "login_required")
            return Result.Failure(ApiError.Unauthorized(RegisterUnauthorized));

        return Result.Failure(response.Error);
    }

    // --- transport ---------------------------------------------------------

    /// <param name="readBody">
    /// false to skip reading the response body.
    /// </param>
    private async Task<Result<T>> SendAsync<T>(
        string path, object body, CancellationToken ct, bool readBody = true)
    {
        try
        {
            // The using disposes the response and its content stream once the status and body have
            // been handled.
            using var resp = await _http.PostAsJsonAsync(path, body, JsonOptions, ct)
                .ConfigureAwait(false);

            if (!resp.IsSuccessStatusCode)
                return Result<T>.Failure(await MapErrorAsync(resp, ct).ConfigureAwait(false));

            // Only an explicit Content-Length of 0 skips reading. A chunked response with no
            // length header is still parsed, and an empty chunked body then raises a
            // JsonException.
            if (!readBody || resp.Content.Headers.ContentLength == 0)
                return Result<T>.Success(default!);

            return Result<T>.Success(
                await resp.Content.ReadFromJsonAsync<T>(JsonOptions, ct).ConfigureAwait(false));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return Result<T>.Failure(ApiError.Cancelled("Request cancelled."));
        }
        catch (OperationCanceledException ex)
        {
            return Result<T>.Failure(ApiError.Timeout("Request timed out.", ex.Message));
        }
        catch (JsonException)
        {
            return Result<T>.Failure(ApiError.Internal("Invalid backend response."));
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning(ex, "PDF digest signing network error on {Path}", path);
            return Result<T>.Failure(ApiError.Network("PDF digest signing network error.", ex.Message));
        }
    }

    // --- mapping -------------------------------------------------------------

    private static Result<DigestSignStatus> Map(StatusResponse dto)
    {
        // The backend signals a contradictory/odd state with `error` set.
        if (!string.IsNullOrWhiteSpace(dto.Error))
            return Result<DigestSignStatus>.Failure(
                ApiError.Internal(dto.Error.Trim()));

        // Any state other than COMPLETE, compared ignoring case, counts as still pending and keeps
        // the raw state text, even a null one.
        if (!string.Equals(dto.State, "COMPLETE", StringComparison.OrdinalIgnoreCase))
            return Result<DigestSignStatus>.Success(
                new DigestSignStatus(DigestSignState.Pending, dto.State));

        // A null endResult becomes "", so it fails the OK test and below maps to Failed with an
        // empty result text.
        var endResult = (dto.EndResult ?? string.Empty).ToUpperInvariant();
        if (endResult == "OK")
        {
            byte[]? signature, signerCert;
            try
            {
                // An empty or missing signature becomes null, which neither algorithm arm accepts,
                // so an OK reply without a signature becomes signature_unverified.
                signature = string.IsNullOrEmpty(dto.Signature) ? null : Convert.FromBase64String(dto.Signature);
                signerCert = string.IsNullOrEmpty(dto.SignerCert) ? null : Convert.FromBase64String(dto.SignerCert);
            }
            catch (FormatException)
            {
                return Result<DigestSignStatus>.Failure(
                    ApiError.Internal("Invalid backend response."));
            }

            // The signature must fit the algorithm the backend reports; an
            // unknown algorithm or a malformed signature is rejected.
            var algOk = dto.SignatureAlgorithm switch
            {
                RsaAlgorithm => signature is { Length: > 0 },
                EcdsaAlgorithm => signature is { Length: 64 },
                _ => false,
            };
            // For example, ecdsa-with-SHA256 with a 71-byte signature, or an unknown or null
            // algorithm, is refused even though endResult is OK.
            if (!algOk)
                return Result<DigestSignStatus>.Failure(
                    ApiError.Internal("signature_unverified"));

            return Result<DigestSignStatus>.Success(
                new DigestSignStatus(DigestSignState.Complete, "OK", signature,
                    dto.SignatureAlgorithm, signerCert));
        }

        // For example, "expired" is uppercased to EXPIRED and becomes Expired, while "REJECTED"
        // becomes Failed; the uppercased text is kept either way.
        return Result<DigestSignStatus>.Success(
            new DigestSignStatus(endResult is "TIMEOUT" or "EXPIRED" ? DigestSignState.Expired : DigestSignState.Failed, endResult));
    }

    /// <summary>
    /// Builds an ApiError from a non-success response. The raw body is kept as detail, and a code
    /// resolved from its JSON is used as the message when present.
    /// </summary>
    private static async Task<ApiError> MapErrorAsync(
        HttpResponseMessage resp, CancellationToken ct)
    {
        string? body = null;
        string? code = null;
        try
        {
            // If reading the body fails, body stays null. A body that is not JSON leaves code null
            // but the text is still kept.
            body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (body.Length > 0)
                try
                { code = JsonSerializer.Deserialize<BackendError>(body, JsonOptions)?.Resolved; }
                catch (JsonException)
                { }
        }
        catch (Exception ex) when (ex is HttpRequestException or
                                       InvalidOperationException or
                                       OperationCanceledException)
        { }

        // A code that is whitespace only is treated as absent, so the status-based default name is
        // used.
        var detail = string.IsNullOrWhiteSpace(code) ? null : code;
        // For example, 409 with no code gives BadRequest "conflict", and 503 with no code gives
        // Server "server_503" with any Retry-After attached.
        return resp.StatusCode switch
        {
            System.Net.HttpStatusCode.NotFound => ApiError.NotFound(detail ?? "not_found", body),
            System.Net.HttpStatusCode.BadRequest => ApiError.BadRequest(detail ?? "invalid_body", body),
            System.Net.HttpStatusCode.Unauthorized => ApiError.Unauthorized(detail ?? "unauthorized", body),
            System.Net.HttpStatusCode.Forbidden => ApiError.Forbidden(detail ?? "forbidden", body),
            System.Net.HttpStatusCode.Gone => ApiError.Gone(detail ?? "gone", body),
            System.Net.HttpStatusCode.Conflict => ApiError.BadRequest(detail ?? "conflict", body),
            System.Net.HttpStatusCode.TooManyRequests => ApiError.RateLimited(
                detail ?? "rate_limited", body, PollRetry.RetryAfterOf(resp)),
            System.Net.HttpStatusCode.RequestTimeout => ApiError.Timeout(detail ?? "timeout", body),
            _ when detail == "signature_unverified" =>
                // A signature that failed verification is a data-integrity
                // failure, not a server error.
                ApiError.Internal(detail, body),
            _ when (int)resp.StatusCode >= 500 => ApiError.Server(
                detail ?? $"server_{(int)resp.StatusCode}", body)
                with
                { RetryAfter = PollRetry.RetryAfterOf(resp) },
            _ => ApiError.Internal(detail ?? $"unexpected_{(int)resp.StatusCode}", body),
        };
    }

    /// <summary>
    /// The revision number decides which hashes are sent. At revIndex 1 pageSha256 is sent and
    /// priorCmsSha256 is left out; at revIndex 2 and above it is the reverse. onBehalfOf is sent
    /// only when there is no session id.
    /// </summary>
    private static RegisterRequest RegisterBody(PdfSignatureRegistration r) => new(
        r.SessionId?.ToString("D"),
        Cms: Convert.ToBase64String(r.Cms),
        DocId: r.DocId,
        RevIndex: r.RevIndex,
        // At revIndex 1 there are no prior revisions.
        PriorCmsSha256: r.RevIndex > 1 ? r.PriorCmsSha256 : null,
        FileName: PdfSigning.SanitizeFileName(r.FileName),
        InSha256: r.InSha256,
        PageSha256: r.RevIndex == 1 ? r.PageSha256 : null,
        SigRevSha256: r.SigRevSha256,
        OutSha256: r.OutSha256,
        OnBehalfOf: r.SessionId is null && !string.IsNullOrWhiteSpace(r.OnBehalfOf)
            ? r.OnBehalfOf.Trim() : null);

    /// <summary>
    /// The JsonPropertyName attributes pin the wire names. This matters where they differ from the
    /// camelCase default, as with docID.
    /// </summary>
    private sealed record StartRequest(
        [property: JsonPropertyName("dtbs")] string Dtbs,
        [property: JsonPropertyName("fileName")] string FileName,
        [property: JsonPropertyName("onBehalfOf")] string? OnBehalfOf,
        [property: JsonPropertyName("flow")] string Flow);

    private sealed record SessionRequest(
        [property: JsonPropertyName("sessionId")] string SessionId);

    private sealed record RegisterRequest(
        [property: JsonPropertyName("sessionId")] string? SessionId,
        [property: JsonPropertyName("cms")] string Cms,
        [property: JsonPropertyName("docID")] string DocId,
        [property: JsonPropertyName("revIndex")] int RevIndex,
        [property: JsonPropertyName("priorCmsSha256")] IReadOnlyList<string>? PriorCmsSha256,
        [property: JsonPropertyName("fileName")] string FileName,
        [property: JsonPropertyName("inSha256")] string InSha256,
        [property: JsonPropertyName("pageSha256")] string? PageSha256,
        [property: JsonPropertyName("sigRevSha256")] string SigRevSha256,
        [property: JsonPropertyName("outSha256")] string OutSha256,
        [property: JsonPropertyName("onBehalfOf")] string? OnBehalfOf);

    private sealed record StartResponse(
        [property: JsonPropertyName("sessionId")] string SessionId,
        [property: JsonPropertyName("vc")] string Vc,
        [property: JsonPropertyName("expiresAt")] string? ExpiresAt);

    private sealed record StatusResponse(
        [property: JsonPropertyName("state")] string State,
        [property: JsonPropertyName("endResult")] string? EndResult,
        [property: JsonPropertyName("signature")] string? Signature,
        [property: JsonPropertyName("signatureAlgorithm")] string? SignatureAlgorithm,
        [property: JsonPropertyName("signerCert")] string? SignerCert,
        [property: JsonPropertyName("error")] string? Error = null);

    /// <summary>
    /// Resolved prefers a known errorCode, then error, then code. For example, errorCode "X" with
    /// code "c" and no error resolves to "c", because an unrecognised errorCode is ignored.
    /// </summary>
    private sealed record BackendError(
        [property: JsonPropertyName("error")] string? Error,
        [property: JsonPropertyName("errorCode")] string? ErrorCode = null,
        [property: JsonPropertyName("code")] string? Code = null)
    {
        // `errorCode` carries the constant form (REPRESENTATION_REVOKED), which
        // maps to its snake-case code; otherwise fall back to `error`, then `code`.
        public string? Resolved => ErrorCode switch
        {
            "REPRESENTATION_REVOKED" => "representation_revoked",
            _ => !string.IsNullOrWhiteSpace(Error) ? Error : Code,
        };
    }
}
