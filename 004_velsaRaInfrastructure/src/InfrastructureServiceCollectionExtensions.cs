using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Configuration;
using velsaRa.Infrastructure.Dashboard;
using velsaRa.Infrastructure.Demo;
using velsaRa.Infrastructure.Files;
using velsaRa.Infrastructure.Pades;
using velsaRa.Infrastructure.Time;
using velsaRa.Infrastructure.Tokens;
using velsaRa.Infrastructure.Tokens.OpenSc;

namespace velsaRa.Infrastructure;

/// <summary>Registers the infrastructure services: tokens (demo card, OpenSC, PKCS#11 modules), PAdES, files and the portal side.</summary>
public static partial class InfrastructureServiceCollectionExtensions
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        services.AddOptions<TokenOptions>().Bind(configuration.GetSection(TokenOptions.SectionName));

        services.AddSingleton<IClock, SystemClock>();
        services.AddSingleton<ISignedPdfStore, DownloadsPdfStore>();
        services.AddSingleton<IDesktopActivityLog, DesktopActivityLog>();
        services.AddSingleton<ITokenRecordStore>(_ => new TokenRecordStore(TokenRecordStore.DefaultPath));
        services.AddSingleton<ITokenPresenceWatcher, TokenPresenceWatcher>();
        services.AddHttpClient<ITokenRevocationService, TokenCrlCache>();

        // PAdES through the SDK; its completion step takes the named client.
        services.AddHttpClient("velsaRa.Pades");
        services.AddSingleton<IEidPades, RealEidPades>();
        services.AddSingleton<ITokenPdfSigner, TokenPdfSigner>();
        services.AddSingleton<IPdfPageRenderer, WindowsPdfPageRenderer>();

        // Tokens: the bundled OpenSC and the configured PKCS#11 modules, with the demo card in front of both.
        services.AddSingleton<OpenScBundle>();
        services.AddSingleton<DemoToken>();
        services.AddSingleton(sp => new TokenModuleProviders(TokenModules.CreateProviders(
            sp.GetRequiredService<OpenScBundle>(), sp.GetRequiredService<IOptions<TokenOptions>>().Value,
            sp.GetRequiredService<ILoggerFactory>())));
        services.AddSingleton<TokenRegistry>();
        services.AddSingleton<ITokenRegistry>(sp => new DemoAwareTokenRegistry(
            sp.GetRequiredService<TokenRegistry>(), sp.GetRequiredService<DemoToken>()));
        services.AddSingleton<OpenScTokenService>();
        services.AddSingleton<IEidTokenService>(sp => new DemoAwareEidTokenService(
            sp.GetRequiredService<OpenScTokenService>(), sp.GetRequiredService<DemoToken>()));

        AddPortalServices(services, configuration);
        return services;
    }

    /// <summary>The portal side (HTTP clients, session store, sign-in and the rest); implemented in its own file.</summary>
    static partial void AddPortalServices(IServiceCollection services, IConfiguration configuration);
}
