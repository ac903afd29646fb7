using System.Net.Http.Headers;
using velsaRa.Domain.Primitives;

namespace velsaRa.Infrastructure.Http;

/// <summary>
/// Runs a one-shot poll attempt again while the server answers with a transient failure and the requested wait
/// is short (at most 30 seconds). If the server asks for a longer wait, the failure is returned at once.
/// </summary>
internal static class PollRetry
{
    private const int MaxAttempts = 4;
    private static readonly TimeSpan MaxDelay = TimeSpan.FromSeconds(30);

    public static async Task<Result<T>> RunAsync<T>(Func<Task<Result<T>>> attempt, CancellationToken ct)
    {
        // tried counts attempts from 1, so at most 4 calls are made and at most 3 waits happen
        // between them.
        for (var tried = 1; ; tried++)
        {
            var result = await attempt().ConfigureAwait(false);
            // Non-transient errors, such as a refusal, are returned without retrying since
            // repeating would give the same answer.
            if (result.IsSuccess || tried == MaxAttempts || ct.IsCancellationRequested || !IsTransient(result.Error.Code))
            {
                return result;
            }
            // Without a Retry-After the wait grows linearly: 1 s, then 2 s, then 3 s.
            var wait = result.Error.RetryAfter ?? TimeSpan.FromSeconds(tried);
            // A wait over 30 seconds is not slept through; the caller gets the throttled failure
            // and can decide itself.
            if (wait > MaxDelay)
            {
                return result;
            }
            try
            {
                await Task.Delay(wait, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the wait becomes a Cancelled result, not an exception,
                // matching the Result style of the attempts.
                return Result<T>.Failure(ApiError.Cancelled("Poll cancelled."));
            }
        }
    }

    /// <summary>The wait that a response's Retry-After header asks for, given as a delay or as an HTTP date.</summary>
    public static TimeSpan? RetryAfterOf(HttpResponseMessage response)
    {
        var retryAfter = response.Headers.RetryAfter;
        if (retryAfter is null)
        {
            return null;
        }
        if (retryAfter.Delta is { } delta)
        {
            return delta;
        }
        if (retryAfter.Date is { } at)
        {
            var wait = at - DateTimeOffset.UtcNow;
            // An HTTP date already in the past gives zero rather than a negative delay.
            return wait > TimeSpan.Zero ? wait : TimeSpan.Zero;
        }
        return null;
    }

    private static bool IsTransient(ApiErrorCode code)
        => code is ApiErrorCode.Transport or ApiErrorCode.Timeout or ApiErrorCode.RateLimited or ApiErrorCode.ServiceUnavailable;
}
