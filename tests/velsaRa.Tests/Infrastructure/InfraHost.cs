using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application;
using velsaRa.Application.Demo;
using velsaRa.Infrastructure;

namespace velsaRa.Tests.Infrastructure;

/// <summary>DemoMode is process-wide, so every test that depends on it runs in this collection.</summary>
[CollectionDefinition("DemoMode", DisableParallelization = true)]
public sealed class DemoModeCollection;

/// <summary>Services as AppHost builds them (application + infrastructure) over in-memory settings.</summary>
public sealed class InfraHost : IDisposable
{
    public InfraHost(bool demo, Dictionary<string, string?>? settings = null)
    {
        DemoMode.IsActive = demo;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings ?? []).Build();
        Services = new ServiceCollection().AddLogging().AddApplication().AddInfrastructure(configuration).BuildServiceProvider();
    }

    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>A one-page PDF, enough for the PAdES stand-in.</summary>
    public static byte[] Pdf => "%PDF-1.4\n1 0 obj<</Type /Catalog /Pages 2 0 R>>endobj\n2 0 obj<</Type /Pages /Kids [3 0 R] /Count 1>>endobj\n3 0 obj<</Type /Page /Parent 2 0 R /MediaBox [0 0 595 842]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n"u8.ToArray();

    public void Dispose()
    {
        Services.Dispose();
        DemoMode.IsActive = false;
    }
}
