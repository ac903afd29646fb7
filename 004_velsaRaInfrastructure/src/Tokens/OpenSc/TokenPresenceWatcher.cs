using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>
/// Presence adapter for Windows: polls the readers on a timer and raises <see cref="Changed"/>
/// only when the set of cards differs from the last check.
/// </summary>
public sealed class TokenPresenceWatcher : ITokenPresenceWatcher, IDisposable
{
    private readonly Func<IReadOnlyList<string>> _probe;
    private readonly object _gate = new();
    private EventHandler? _changed;
    private Timer? _timer;
    private string _last = string.Empty;
    private long _ticks;
    private long _lastTick;

    public TokenPresenceWatcher()
        : this(() => PcscCards.List().Select(c => $"{c.ReaderName}|{Convert.ToHexString(c.Atr)}").ToList())
    {
    }

    public TokenPresenceWatcher(Func<IReadOnlyList<string>> probe)
    {
        _probe = probe;
    }

    /// <summary>
    /// The first subscriber starts the poll; the last to leave stops it.
    /// </summary>
    public event EventHandler? Changed
    {
        add
        {
            lock (_gate)
            {
                _changed += value;
                if (_timer is null)
                {
                    // The baseline is taken at subscribe time, so cards already inserted do not
                    // raise Changed on the first tick.
                    _last = Snapshot();
                    _timer = new Timer(_ => Tick(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                }
            }
        }
        remove
        {
            lock (_gate)
            {
                _changed -= value;
                // Delegate removal leaves null once no handlers remain, and that is when the timer
                // stops.
                if (_changed is null)
                {
                    _timer?.Dispose();
                    _timer = null;
                }
            }
        }
    }

    internal void Tick()
    {
        // The probe runs outside the lock so a slow reader scan does not block subscribe or
        // unsubscribe. Ticks are numbered before their scan, as two can overlap when a scan takes
        // longer than the period.
        var tick = Interlocked.Increment(ref _ticks);
        var now = Snapshot();
        EventHandler? handler;
        lock (_gate)
        {
            // A scan that began before the last one checked is older, so it is dropped.
            if (tick < _lastTick)
            {
                return;
            }

            _lastTick = tick;
            if (now == _last)
            {
                return;
            }

            _last = now;
            handler = _changed;
        }

        // Handlers are invoked outside the lock so a handler can unsubscribe without deadlocking.
        handler?.Invoke(this, EventArgs.Empty);
    }

    private string Snapshot()
    {
        try
        {
            // Ordinal sorting makes the snapshot independent of reader enumeration order.
            return string.Join(";", _probe().Order(StringComparer.Ordinal));
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or InvalidOperationException)
        {
            // winscard.dll absent or unusable: read as "no readers" rather than
            // take the app down on the polling thread.
            return string.Empty;
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
