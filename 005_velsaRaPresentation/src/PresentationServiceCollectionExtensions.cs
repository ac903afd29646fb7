/*
 * Registers the presentation layer's page view models and two shared services in the
 * dependency-injection container, and returns the collection for chaining.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Presentation.ViewModels;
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
        // PersonExtras, ShellViewModel and PendingRegistrations are singletons, so every page and
        // the shell share one instance; every other view model is transient, and a new one with
        // its own state is built on each resolve.
        services.AddSingleton<Services.PersonExtras>();
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<ChildrenViewModel>();
        services.AddTransient<ActivityViewModel>();
        services.AddTransient<OrganizationsViewModel>();
        services.AddTransient<CertificatesViewModel>();
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<EidTokenViewModel>();
        services.AddTransient<TokensViewModel>();
        services.AddTransient<StampPlacementViewModel>();
        services.AddSingleton<ShellViewModel>();
        services.AddTransient<LoginViewModel>();
        services.AddTransient<SignViewModel>();
        services.AddSingleton<Services.PendingRegistrations>();
        return services;
    }
}
