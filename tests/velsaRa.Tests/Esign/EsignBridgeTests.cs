/*
 * Integration test for the e-sign bridge. It builds the real service graph from in-memory
 * configuration, starts the hosted services by hand and connects a WebSocket client on loopback,
 * as a browser page would. It drives WebSessionStore by setting a session and then expiring it,
 * and checks that the bridge first sends the person's id, then closes without a message, and after
 * the host stops refuses connections.
 */
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using velsaRa.Application;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Auth;
using velsaRa.Infrastructure;
using velsaRa.Infrastructure.Auth;
using velsaRa.Infrastructure.Esign;

namespace velsaRa.Tests.Esign;

public class EsignBridgeTests
{
    /// <summary>Connects as a page would; the one text message the bridge sends, or null when it closes without one.</summary>
    private static async Task<string?> ReceiveAsync(int port)
    {
        using var ws = new ClientWebSocket();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), timeout.Token);
        var buffer = new byte[16 * 1024];
        var result = await ws.ReceiveAsync(buffer, timeout.Token);
        return result.MessageType == WebSocketMessageType.Close ? null : Encoding.UTF8.GetString(buffer, 0, result.Count);
    }

    [Fact]
    public async Task Bridge_serves_the_signed_in_identity_on_loopback_until_sign_out_and_stops_with_the_host()
    {
        // The port is picked before configuration is built so the bridge binds to it and WsPort
        // can be compared with it.
        var port = Loopback.FreePort();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["velsaRa:Backend:BaseUrl"] = "http://127.0.0.1:9/",
            [EsignBridgeService.PortKey] = port.ToString(CultureInfo.InvariantCulture),
        }).Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddLogging()
            .AddApplication()
            .AddInfrastructure(configuration);
        // Host stand-in: the session file lives in a temp folder instead of the user's app data.
        services.AddSingleton(new WebSessionStore(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")));
        services.AddEsignBridge();
        using var provider = services.BuildServiceProvider();
        var hosted = provider.GetServices<IHostedService>().ToList();
        // The bridge runs as a hosted service, so nothing listens until each one has been started.
        foreach (var h in hosted) await h.StartAsync(default);
        var bridge = provider.GetRequiredService<IEsignBridgeService>();
        Assert.True(bridge.IsRunning);
        Assert.Equal(port, bridge.WsPort);

        var sessions = provider.GetRequiredService<WebSessionStore>();
        // The personId the bridge sends is expected to be the last constructor argument.
        sessions.Set(new WebSession("token", "u-1", "Bat Dorj", "AB12345678")); // sign-in approved
        // The ?? "null" fallback means a closed connection ends in a failed property lookup rather
        // than Parse being handed null.
        using (var doc = JsonDocument.Parse(await ReceiveAsync(port) ?? "null"))
            Assert.Equal("AB12345678", doc.RootElement.GetProperty("personId").GetString());

        await sessions.ExpireAsync(); // signed out
        Assert.Null(await ReceiveAsync(port));

        foreach (var h in hosted) await h.StopAsync(default);
        Assert.False(bridge.IsRunning);
        // Once the host has stopped, connecting throws a WebSocketException.
        await Assert.ThrowsAnyAsync<WebSocketException>(() => ReceiveAsync(port));
    }

    [Fact]
    public void Crypto_self_test_passes() => Assert.EndsWith(": OK (sign and verify)", EsignCrypto.SelfTest());
}
