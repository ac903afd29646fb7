namespace velsaRa.Domain.Primitives;

/// <summary>The outcome of an operation that returns no value: success, or an <see cref="ApiError"/>.</summary>
public class Result
{
    private readonly ApiError? _error;

    protected Result(ApiError? error) => _error = error;

    public bool IsSuccess => _error is null;
    public bool IsFailure => _error is not null;

    /// <summary>The failure; reading it on a success throws.</summary>
    public ApiError Error => _error ?? throw new InvalidOperationException("A successful result has no error.");

    public static Result Success() => new(null);

    public static Result Failure(ApiError error) => new(error ?? throw new ArgumentNullException(nameof(error)));
}

/// <summary>The outcome of an operation that returns a <typeparamref name="T"/>: its value, or an <see cref="ApiError"/>.</summary>
public sealed class Result<T> : Result
{
    private readonly T _value;

    private Result(T value, ApiError? error) : base(error) => _value = value;

    /// <summary>The value; the type's default on a failure.</summary>
    public T Value => _value;

    public static Result<T> Success(T value) => new(value, null);

    public static new Result<T> Failure(ApiError error) => new(default!, error ?? throw new ArgumentNullException(nameof(error)));
}
