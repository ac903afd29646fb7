using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Auth;
using velsaRa.Infrastructure;
using velsaRa.Infrastructure.Auth;
using velsaRa.Stubs.Portal;
using Xunit;

namespace velsaRa.Tests.Portal;

/// <summary>
/// The stand-in portal, started once in-process on a free loopback port, and the services built as
/// AppHost builds them with <c>velsaRa:Backend:BaseUrl</c> pointing at it. Use with
/// <c>[Collection(PortalCollection.Name)]</c>; the portal's memory is shared by the collection.
/// </summary>
public sealed class PortalFixture : IAsyncLifetime
{
    public PortalServer Portal { get; private set; } = null!;

    public string NationalId => Portal.State.Seed.Person.NationalId;

    public async Task InitializeAsync() => Portal = await PortalServer.StartAsync();

    public async Task DisposeAsync()
    {
        await Portal.DisposeAsync();
        if (Directory.Exists(SessionRoot)) Directory.Delete(SessionRoot, recursive: true);
    }

    /// <summary>
    /// AddApplication + AddInfrastructure with the portal address (or <paramref name="baseUrl"/>); the
    /// session file goes to a fresh temporary folder. <paramref name="swap"/> replaces host stand-ins.
    /// </summary>
    public ServiceProvider Services(Action<IServiceCollection>? swap = null, string? baseUrl = null)
    {
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["velsaRa:Backend:BaseUrl"] = baseUrl ?? Portal.BaseUrl })
            .Build();
        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(config);
        services.AddApplication().AddInfrastructure(config);
        services.AddSingleton(new WebSessionStore(SessionPath()));
        // WinRT's PDF renderer is Windows-only; off Windows its module's finalizer can crash the test host.
        services.AddSingleton<IPdfPageRenderer, NoPreview>();
        swap?.Invoke(services);
        return services.BuildServiceProvider();
    }

    private sealed class NoPreview : IPdfPageRenderer
    {
        public Task<byte[]?> RenderPngAsync(byte[] pdf, int pageIndex, uint pixelWidth, CancellationToken ct = default) =>
            Task.FromResult<byte[]?>(null);
    }

    private static readonly string SessionRoot = Path.Combine(Path.GetTempPath(), "velsaRa-portal-tests-" + Environment.ProcessId);

    /// <summary>A fresh session file path under this run's temporary folder.</summary>
    public static string SessionPath() => Path.Combine(SessionRoot, Guid.NewGuid().ToString("N"), "session.json");

    /// <summary>Signs the seeded person in through ICitizenAuthService (the stand-in approves at once).</summary>
    public async Task<WebSession> SignInAsync(IServiceProvider services)
    {
        var auth = services.GetRequiredService<ICitizenAuthService>();
        var challenge = await auth.StartAsync(NationalId);
        Assert.True(challenge.IsSuccess, challenge.IsFailure ? challenge.Error.Message : null);
        var session = await auth.WaitAsync(challenge.Value.SessionId);
        Assert.True(session.IsSuccess, session.IsFailure ? session.Error.Message : null);
        return session.Value;
    }
}

[CollectionDefinition(Name)]
public sealed class PortalCollection : ICollectionFixture<PortalFixture>
{
    public const string Name = "Stand-in portal";
}
