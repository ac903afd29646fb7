/*
 * Registers the portal clients. Shared singletons hold the cookies, the session store and the
 * identity cache, and typed HttpClients all get the same base address, primary handler and
 * delegating-handler chain from Portal. The profile services class is one typed client exposed
 * under five interfaces by forwarding registrations.
 */
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Configuration;
using velsaRa.Infrastructure.Auth;
using velsaRa.Infrastructure.Http;

namespace velsaRa.Infrastructure;

public static partial class InfrastructureServiceCollectionExtensions
{
    /// <summary>
    /// The portal side: one cookie jar for all portal clients, their base address from
    /// <c>velsaRa:Backend:BaseUrl</c>, the saved address override, the session Bearer and the 401 handling.
    /// </summary>
    static partial void AddPortalServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddOptions<velsaRaOptions>().Bind(configuration.GetSection(velsaRaOptions.SectionName));
        // TryAdd lets an override registered earlier win over the no-op default.
        services.TryAddSingleton<IPortalAddressOverride, NoPortalAddressOverride>();
        // A single container means cookies set on the sign-in client are sent by every other
        // portal client.
        services.AddSingleton<CookieContainer>();
        services.AddSingleton(_ => new WebSessionStore(WebSessionStore.DefaultPath));
        // The interface forwards to the concrete singleton, so both resolve to one store and one
        // Changed event.
        services.AddSingleton<IWebSessionStore>(sp => sp.GetRequiredService<WebSessionStore>());
        services.AddSingleton<SessionIdentityCache>();
        // Same forwarding, so the concrete cache that PortalProfileServices writes and the
        // interface share one instance.
        services.AddSingleton<ISessionIdentityCache>(sp => sp.GetRequiredService<SessionIdentityCache>());
        services.AddTransient<PortalAddressHandler>();
        services.AddTransient<SessionExpiryHandler>();
        // Handlers are transient because the HTTP client factory builds a fresh chain for each
        // handler pipeline it creates.
        services.AddTransient<SessionBearerHandler>();

        Portal(services.AddHttpClient<ITokenEnrollmentService, PortalTokenEnrollmentService>());
        Portal(services.AddHttpClient<IPdfDigestSigningService, PdfDigestSigningService>());
        Portal(services.AddHttpClient<ICitizenAuthService, PortalCitizenAuthService>());
        Portal(services.AddHttpClient<PortalProfileServices>());
        // Each interface resolves a new typed-client instance; state that must last lives in the
        // singletons above, not in PortalProfileServices.
        services.AddTransient<IUserProfileService>(sp => sp.GetRequiredService<PortalProfileServices>());
        services.AddTransient<ICitizenCertificateService>(sp => sp.GetRequiredService<PortalProfileServices>());
        services.AddTransient<IOrgService>(sp => sp.GetRequiredService<PortalProfileServices>());
        services.AddTransient<IGuardianService>(sp => sp.GetRequiredService<PortalProfileServices>());
        services.AddTransient<IDashboardService>(sp => sp.GetRequiredService<PortalProfileServices>());
    }

    private static void Portal(IHttpClientBuilder client) => client
        .ConfigureHttpClient((sp, http) =>
        {
            // A missing or relative BaseUrl leaves BaseAddress unset rather than failing at
            // registration.
            if (Uri.TryCreate(sp.GetRequiredService<IOptions<velsaRaOptions>>().Value.Backend.BaseUrl, UriKind.Absolute, out var baseUrl))
                http.BaseAddress = baseUrl;
        })
        .ConfigurePrimaryHttpMessageHandler(sp => new SocketsHttpHandler
        {
            CookieContainer = sp.GetRequiredService<CookieContainer>(),
            UseCookies = true,
        })
        // Outermost first: the address override rewrites the origin before anything else sees it.
        .AddHttpMessageHandler<PortalAddressHandler>()
        .AddHttpMessageHandler<SessionExpiryHandler>()
        .AddHttpMessageHandler<SessionBearerHandler>();
}
