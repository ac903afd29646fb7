namespace velsaRa.Domain.Primitives;

/// <summary>The kind of a failed service call; the transient kinds are retried by pollers.</summary>
public enum ApiErrorCode
{
    BadRequest,
    Unauthorized,
    Forbidden,
    NotFound,
    Gone,
    RateLimited,
    Timeout,
    /// <summary>No response arrived (network failure).</summary>
    Transport,
    /// <summary>The server answered with a 5xx status.</summary>
    ServiceUnavailable,
    Internal,
    Cancelled,
}

/// <summary>
/// A service failure: its kind, a machine-readable message (an error code such as
/// <c>pin_incorrect</c> or <c>REQUEST_INVALID</c>), an optional detail (e.g. the response body)
/// and, for throttling and server errors, how long to wait before retrying.
/// </summary>
public sealed record ApiError(ApiErrorCode Code, string Message, string? Detail = null)
{
    public TimeSpan? RetryAfter { get; init; }

    public static ApiError BadRequest(string message, string? detail = null) => new(ApiErrorCode.BadRequest, message, detail);
    public static ApiError Unauthorized(string message, string? detail = null) => new(ApiErrorCode.Unauthorized, message, detail);
    public static ApiError Forbidden(string message, string? detail = null) => new(ApiErrorCode.Forbidden, message, detail);
    public static ApiError NotFound(string message, string? detail = null) => new(ApiErrorCode.NotFound, message, detail);
    public static ApiError Gone(string message, string? detail = null) => new(ApiErrorCode.Gone, message, detail);
    public static ApiError Timeout(string message, string? detail = null) => new(ApiErrorCode.Timeout, message, detail);
    public static ApiError Network(string message, string? detail = null) => new(ApiErrorCode.Transport, message, detail);
    public static ApiError Server(string message, string? detail = null) => new(ApiErrorCode.ServiceUnavailable, message, detail);
    public static ApiError Internal(string message, string? detail = null) => new(ApiErrorCode.Internal, message, detail);
    public static ApiError Cancelled(string message) => new(ApiErrorCode.Cancelled, message);

    public static ApiError RateLimited(string message, string? detail = null, TimeSpan? retryAfter = null)
        => new(ApiErrorCode.RateLimited, message, detail) { RetryAfter = retryAfter };
}
