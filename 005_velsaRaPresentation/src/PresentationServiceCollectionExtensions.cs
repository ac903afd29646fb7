using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Presentation.ViewModels.Pages;

namespace velsaRa.Presentation;

public static class PresentationServiceCollectionExtensions
{
    /// <summary>
    /// The page view models, one per page instance. The host registers the localization, UI
    /// dispatcher and navigation services, which depend on its UI.
    /// </summary>
    public static IServiceCollection AddPresentation(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddTransient<EidTokenViewModel>();
        services.AddTransient<TokensViewModel>();
        services.AddTransient<StampPlacementViewModel>();
        return services;
    }
}
