using velsaRa.Application.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace velsaRa.Infrastructure.Esign;

public static class EsignServiceCollectionExtensions
{
    /// <summary>
    /// Registers the eSign bridge as <see cref="IEsignBridgeService"/> and as a hosted service, so it
    /// listens while the host runs and closes on shutdown.
    /// </summary>
    public static IServiceCollection AddEsignBridge(this IServiceCollection services)
    {
        services.AddSingleton<EsignBridgeService>();
        services.AddSingleton<IEsignBridgeService>(sp => sp.GetRequiredService<EsignBridgeService>());
        services.AddHostedService(sp => sp.GetRequiredService<EsignBridgeService>());
        return services;
    }
}
