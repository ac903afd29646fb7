using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Application.Demo;

/// <summary>
/// The application-wide demo switch: while it is on, tokens are the demo card, verification runs
/// offline and signed files are marked as demo. Turned on by the sign-in's demo entry and off by
/// the demo logout; <see cref="Changed"/> tells the shell.
/// </summary>
public static class DemoMode
{
    private static volatile bool _active;

    public static bool IsActive
    {
        get => _active;
        set
        {
            if (_active == value) return;
            _active = value;
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }

    public static event EventHandler? Changed;

    /// <summary>The organization the demo card's certificates are issued for.</summary>
    public static TokenOrganization Organization { get; } = new("DEMO00000000", "Демо байгууллага");
}
