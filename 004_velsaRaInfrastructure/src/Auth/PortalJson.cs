/*
 * Sends one request to the portal and folds the outcome into a Result. Success bodies are read as
 * JSON with web defaults and string enums. Error statuses map to ApiError kinds, with the body's
 * error string as the code. Cancellation, timeouts, bad JSON and network errors become failures
 * instead of exceptions.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using velsaRa.Domain.Primitives;
using velsaRa.Infrastructure.Http;

namespace velsaRa.Infrastructure.Auth;

/// <summary>One JSON exchange with the portal as a Result: the body's <c>error</c> code becomes the ApiError message.</summary>
internal static class PortalJson
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads. Null properties are left out
    /// when request bodies are written.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    public static Task<Result<T>> GetAsync<T>(HttpClient http, string path, CancellationToken ct) =>
        SendAsync<T>(http, new HttpRequestMessage(HttpMethod.Get, path), ct);

    public static Task<Result<T>> PostAsync<T>(HttpClient http, string path, object body, CancellationToken ct) =>
        SendAsync<T>(http, new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body, options: Options) }, ct);

    private static async Task<Result<T>> SendAsync<T>(HttpClient http, HttpRequestMessage request, CancellationToken ct)
    {
        try
        {
            using (request)
            using (var response = await http.SendAsync(request, ct).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode) return Result<T>.Failure(await ErrorAsync(response, ct).ConfigureAwait(false));
                // A 204 has no body to read, so it succeeds with default, which is null for
                // reference types.
                if (response.StatusCode == HttpStatusCode.NoContent) return Result<T>.Success(default!);
                var value = await response.Content.ReadFromJsonAsync<T>(Options, ct).ConfigureAwait(false);
                // A body that is the JSON literal null counts as invalid_response.
                return value is null
                    ? Result<T>.Failure(ApiError.Internal("invalid_response"))
                    : Result<T>.Success(value);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only the caller's own token counts as cancellation. Any other
            // OperationCanceledException, such as an HttpClient timeout, is reported as a timeout.
            return Result<T>.Failure(ApiError.Cancelled("Request cancelled."));
        }
        catch (OperationCanceledException ex)
        {
            return Result<T>.Failure(ApiError.Timeout("Request timed out.", ex.Message));
        }
        catch (JsonException)
        {
            return Result<T>.Failure(ApiError.Internal("invalid_response"));
        }
        catch (HttpRequestException ex)
        {
            return Result<T>.Failure(ApiError.Network("network", ex.Message));
        }
    }

    private static async Task<ApiError> ErrorAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        string? code = null;
        try
        {
            // Only a JSON object whose error property is a string supplies the code. Other bodies,
            // including HTML or invalid JSON, fall back to the status code below.
            if (body.Length > 0 && JsonDocument.Parse(body).RootElement is { ValueKind: JsonValueKind.Object } root
                && root.TryGetProperty("error", out var error) && error.ValueKind == JsonValueKind.String)
                code = error.GetString();
        }
        catch (JsonException)
        {
        }

        var status = (int)response.StatusCode;
        // For example, a 503 with no usable error string gets the code "http_503" and, being 500
        // or above, becomes a Server error.
        code = string.IsNullOrWhiteSpace(code) ? $"http_{status}" : code;
        // A 429 also carries the retry delay that PollRetry reads from the response. Unlisted
        // statuses below 500, such as 409, become Internal.
        return response.StatusCode switch
        {
            HttpStatusCode.BadRequest => ApiError.BadRequest(code, body),
            HttpStatusCode.Unauthorized => ApiError.Unauthorized(code, body),
            HttpStatusCode.Forbidden => ApiError.Forbidden(code, body),
            HttpStatusCode.NotFound => ApiError.NotFound(code, body),
            HttpStatusCode.Gone => ApiError.Gone(code, body),
            HttpStatusCode.TooManyRequests => ApiError.RateLimited(code, body, PollRetry.RetryAfterOf(response)),
            _ when status >= 500 => ApiError.Server(code, body),
            _ => ApiError.Internal(code, body),
        };
    }
}
