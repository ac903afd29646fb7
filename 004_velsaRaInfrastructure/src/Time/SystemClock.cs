/*
 * Supplies the current UTC time to callers of IClock, read fresh on every access.
 */
using velsaRa.Application.Abstractions;

namespace velsaRa.Infrastructure.Time;

/// <summary>UTC wall clock.</summary>
public sealed class SystemClock : IClock
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
