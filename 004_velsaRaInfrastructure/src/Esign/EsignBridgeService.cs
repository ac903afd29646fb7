/*
 * Runs a one-shot WebSocket server on the loopback interface: each connection gets the HTTP
 * upgrade, at most one JSON text message with the current identity, and a close. The identity sits
 * in a volatile field that session events replace or clear from any thread, while starting and
 * stopping the listener are serialized by a lock. Start spawns an accept loop that hands each
 * client to its own unawaited task, and Stop ends that loop by stopping the listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Auth;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace velsaRa.Infrastructure.Esign;

/// <summary>
/// The local eSign bridge: a WebSocket endpoint on 127.0.0.1 (port <see cref="PortKey"/>; 0 picks a
/// free one) that tells a connecting page the identity handed over at sign-in — the person id and
/// the certificate (base64 DER; the phone sign-in hands none) — in one text message, and nothing
/// once signed out. Started and stopped with the host.
/// </summary>
public sealed class EsignBridgeService : IEsignBridgeService, IHostedService, IDisposable
{
    /// <summary>Configuration key of the listening port; without it the bridge does not start.</summary>
    public const string PortKey = "Esign:WsPort";

    /// <summary>
    /// Fixed value that RFC 6455 appends to the client's key before hashing for
    /// Sec-WebSocket-Accept.
    /// </summary>
    private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

    private readonly int? _port;
    private readonly ILogger<EsignBridgeService> _log;
    private readonly object _gate = new();
    private TcpListener? _listener;
    private volatile Identity? _identity;

    private sealed record Identity(string? PersonId, byte[]? CertificateDer);

    /// <summary>
    /// The identity follows the web session: set from the session restored at start and from each
    /// sign-in, cleared at sign-out and expiry.
    /// </summary>
    public EsignBridgeService(IConfiguration configuration, IWebSessionStore sessions, ILogger<EsignBridgeService> log)
    {
        _port = configuration.GetValue<int?>(PortKey);
        _log = log;
        // Session events update the identity from here on, and the current session seeds it, so a
        // session restored before the bridge exists is served too.
        sessions.Changed += (_, session) => Follow(session);
        Follow(sessions.Current);
    }

    private void Follow(WebSession? session)
    {
        // Sessions never hand over a certificate here, so only the person id is set: the national
        // id when present, otherwise the user id.
        if (session is null) ClearIdentity();
        else SetIdentity(session.NationalId ?? session.UserId, null);
    }

    public bool IsRunning { get; private set; }

    public int WsPort { get; private set; }

    public void Start()
    {
        lock (_gate)
        {
            if (_listener is not null) return;
            if (_port is not { } port)
            {
                _log.LogWarning("eSign bridge: no port configured ({Key})", PortKey);
                return;
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                _log.LogWarning("eSign bridge: cannot listen on 127.0.0.1:{Port}: {Error}", port, e.SocketErrorCode);
                return;
            }

            _listener = listener;
            // With port 0 the OS picks the port, so the real one is read back from the bound
            // endpoint.
            WsPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            IsRunning = true;
            _ = AcceptLoopAsync(listener);
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            // Stopping the listener makes the pending accept throw, which ends the accept loop;
            // clearing the field lets a later Start bind again.
            _listener?.Stop();
            _listener = null;
            IsRunning = false;
            WsPort = 0;
        }
    }

    public void SetIdentity(string? personId, byte[]? certificateDer) => _identity = new Identity(personId, certificateDer);

    public void ClearIdentity() => _identity = null;

    Task IHostedService.StartAsync(CancellationToken cancellationToken)
    {
        Start();
        return Task.CompletedTask;
    }

    Task IHostedService.StopAsync(CancellationToken cancellationToken)
    {
        Stop();
        return Task.CompletedTask;
    }

    public void Dispose() => Stop();

    private async Task AcceptLoopAsync(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException)
            {
                return; // stopped
            }

            // Each client is served on its own task, so a slow page cannot hold up the next
            // accept.
            _ = ServeAsync(client);
        }
    }

    /// <summary>Completes the WebSocket upgrade, sends the current identity (if any) and closes.</summary>
    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        // One 10-second budget covers reading the request, the handshake and the send; when it
        // expires, the cancellation is logged as a dropped connection.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        try
        {
            var stream = client.GetStream();
            var key = await ReadUpgradeKeyAsync(stream, timeout.Token);
            if (key is null)
            {
                // Anything that is not a GET with Upgrade: websocket and a key gets 426, and the
                // connection then closes.
                await stream.WriteAsync("HTTP/1.1 426 Upgrade Required\r\nConnection: close\r\nContent-Length: 0\r\n\r\n"u8.ToArray(), timeout.Token);
                return;
            }

            // The key plus the GUID is hashed with SHA-1 and base64-encoded, giving the
            // 28-character value the client checks.
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                $"Sec-WebSocket-Accept: {accept}\r\n\r\n"), timeout.Token);

            // The handshake is already written, so the raw stream is wrapped as a server WebSocket
            // with keep-alive pings turned off.
            using var ws = WebSocket.CreateFromStream(stream, isServer: true, subProtocol: null, keepAliveInterval: TimeSpan.Zero);
            // The field is read once into a local, so a sign-out during the send still sends the
            // identity captured here; when signed out, nothing is sent.
            if (_identity is { } identity)
            {
                var json = JsonSerializer.SerializeToUtf8Bytes(new
                {
                    personId = identity.PersonId,
                    certificate = identity.CertificateDer is { } der ? Convert.ToBase64String(der) : null,
                });
                await ws.SendAsync(json, WebSocketMessageType.Text, endOfMessage: true, timeout.Token);
            }

            // Only our close frame is sent; the client's close reply is not awaited before the
            // connection is disposed.
            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, timeout.Token);
        }
        catch (Exception e) when (e is IOException or SocketException or WebSocketException or OperationCanceledException or ObjectDisposedException)
        {
            _log.LogDebug("eSign bridge: connection dropped: {Type}", e.GetType().Name);
        }
    }

    /// <summary>Reads the HTTP request head; the Sec-WebSocket-Key of a WebSocket upgrade, else null.</summary>
    private static async Task<string?> ReadUpgradeKeyAsync(NetworkStream stream, CancellationToken ct)
    {
        var head = new List<byte>();
        var one = new byte[1];
        // Reads one byte at a time so nothing past the blank line is consumed; 8192 bytes is the
        // cap on the head.
        while (head.Count < 8192)
        {
            if (await stream.ReadAsync(one, ct) == 0) return null;
            head.Add(one[0]);
            if (head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n') break;
        }

        var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
        if (!lines[0].StartsWith("GET ", StringComparison.Ordinal)) return null;
        // Header lookup: the name matches case-insensitively, the first match wins and the value
        // is trimmed; a missing header gives null.
        string? Header(string name) => lines.Skip(1)
            .Select(l => l.Split(':', 2))
            .Where(p => p.Length == 2 && p[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
            .Select(p => p[1].Trim())
            .FirstOrDefault();
        // Upgrade must be websocket in any letter case; a missing Sec-WebSocket-Key then also
        // yields null.
        return Header("Upgrade")?.Equals("websocket", StringComparison.OrdinalIgnoreCase) == true
            ? Header("Sec-WebSocket-Key") : null;
    }
}
