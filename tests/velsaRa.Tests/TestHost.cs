using System.Net;
using System.Net.Sockets;
using velsaRa.Presentation.Services;

namespace velsaRa.Tests;

/// <summary>Runs posts at once, one at a time, as the UI thread would; <see cref="Posting"/> tells whether code runs inside a post.</summary>
public sealed class InlineDispatcher : IUiDispatcher
{
    [ThreadStatic] private static bool _posting;
    private readonly object _gate = new();

    public static bool Posting => _posting;
    public bool HasThreadAccess => true;

    public void Post(Action action)
    {
        lock (_gate)
        {
            var outer = _posting;
            _posting = true;
            try { action(); }
            finally { _posting = outer; }
        }
    }
}

public static class Loopback
{
    /// <summary>A loopback port nothing listens on.</summary>
    public static int FreePort()
    {
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }
}
