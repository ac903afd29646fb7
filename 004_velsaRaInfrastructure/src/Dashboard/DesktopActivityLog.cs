/*
 * Keeps an in-memory, newest-first list of at most 100 activity entries tied to the web session
 * token. The constructor subscribes to the session store's Changed event and seeds from its
 * current session. Whenever the token changes, the list is cleared and, if a session exists, an
 * AUTH entry is written. Reset, Record and Entries share one lock, so entries can be recorded from
 * any thread and read as a snapshot.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Auth;

namespace velsaRa.Infrastructure.Dashboard;

/// <summary>
/// The activity log, derived from what the desktop itself did.
///
/// Only this PC's own actions are recorded, and only while a session is signed in.
/// </summary>
public sealed class DesktopActivityLog : IDesktopActivityLog, IDisposable
{
    private const int MaxEntries = 100;

    private readonly IWebSessionStore _sessions;
    private readonly IClock _clock;
    private readonly object _gate = new();
    private readonly List<DashboardActivity> _entries = [];
    private string? _session;

    public DesktopActivityLog(IWebSessionStore sessions, IClock clock)
    {
        _sessions = sessions;
        _clock = clock;
        sessions.Changed += OnSessionChanged;
        Reset(sessions.Current);
    }

    private void OnSessionChanged(object? sender, WebSession? session) => Reset(session);

    private void Reset(WebSession? session)
    {
        lock (_gate)
        {
            // Comparing tokens makes a repeated notification for the same session a no-op, so the
            // log isn't wiped and AUTH isn't recorded twice.
            if (session?.Token == _session)
            {
                return;
            }

            _session = session?.Token;
            _entries.Clear();

            // Signing in is recorded once per session.
            if (session is not null)
            {
                // Record takes the same lock again; the lock re-enters on the same thread.
                Record("AUTH", "OK");
            }
        }
    }

    public IReadOnlyList<DashboardActivity> Entries
    {
        get
        {
            lock (_gate)
            {
                // Returns a copy, so callers never see later inserts or trims.
                return _entries.ToArray();
            }
        }
    }

    public void Record(string type, string result, string? detail = null)
    {
        lock (_gate)
        {
            if (_sessions.Current is null)
            {
                return;
            }

            _entries.Insert(0, new DashboardActivity(
                Guid.NewGuid(), type, "COMPLETE", result, "eID Desktop", detail, _clock.UtcNow));

            // New entries go in at index 0, so trimming drops the oldest: at 101 entries,
            // RemoveRange(100, 1) removes the last one.
            if (_entries.Count > MaxEntries)
            {
                _entries.RemoveRange(MaxEntries, _entries.Count - MaxEntries);
            }
        }
    }

    public void Dispose()
    {
        // Unsubscribing stops the session store from keeping this log alive and resetting it after
        // disposal.
        _sessions.Changed -= OnSessionChanged;
        GC.SuppressFinalize(this);
    }
}
