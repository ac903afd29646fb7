using System.Reflection;
using velsaRa.Application;
using velsaRa.Application.Abstractions;
using velsaRa.Client.Navigation;
using velsaRa.Client.Services;
using velsaRa.Infrastructure;
using velsaRa.Infrastructure.Esign;
using velsaRa.Presentation;
using velsaRa.Presentation.Navigation;
using velsaRa.Presentation.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.EnvironmentVariables;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.UI.Dispatching;
using Serilog;

namespace velsaRa.Client.Hosting;

/// <summary>
/// Composition root for the client.
/// </summary>
internal static class AppHost
{
    /// <summary>
    /// The UI dispatcher queue is taken here because UiDispatcher is registered as a ready-made
    /// instance.
    /// </summary>
    public static IHost Build(DispatcherQueue uiQueue)
    {
        ArgumentNullException.ThrowIfNull(uiQueue);

        HostApplicationBuilder builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            ContentRootPath = AppContext.BaseDirectory,
            EnvironmentName = Environments.Production,
        });

        // Configuration is read from the install directory; environment
        // variable sources are removed so they cannot override appsettings.json.
        builder.Configuration.SetBasePath(AppContext.BaseDirectory);
        IList<IConfigurationSource> configurationSources = builder.Configuration.Sources;
        // Iterates backwards so RemoveAt does not shift the indexes still to be checked.
        for (int sourceIndex = configurationSources.Count - 1; sourceIndex >= 0; sourceIndex--)
        {
            if (configurationSources[sourceIndex] is EnvironmentVariablesConfigurationSource)
            {
                configurationSources.RemoveAt(sourceIndex);
            }
        }

        // Required file: startup fails if appsettings.json is missing. It is added after the
        // default sources, so its values take precedence.
        builder.Configuration.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);

        // writeToProviders is false, so log events go only to Serilog sinks and not to other
        // registered logging providers.
        builder.Services
            .AddSerilog(
                (services, lc) => lc
                    .ReadFrom.Configuration(builder.Configuration)
                    .ReadFrom.Services(services)
                    .Enrich.FromLogContext()
                    .Enrich.WithEnvironmentName()
                    .Enrich.WithMachineName()
                    .Enrich.WithThreadId(),
                writeToProviders: false,
                preserveStaticLogger: false)
            .AddApplication()
            .AddInfrastructure(builder.Configuration)
            .AddPresentation(builder.Configuration);

        builder.Services.AddSingleton<IPortalAddressOverride, PortalAddressOverride>();
        builder.Services.AddSingleton<ILocalizationService>(new LocalizationService(LocalizationService.DefaultPreferencePath));
        builder.Services.AddSingleton<IThemeService, ThemeService>();
        builder.Services.AddSingleton<INavigationService, NavigationService>();
        // A single instance bound to the queue passed in, so every consumer marshals work onto
        // that UI thread.
        builder.Services.AddSingleton<IUiDispatcher>(new UiDispatcher(uiQueue));
        builder.Services.AddSingleton<IClipboardService, ClipboardService>();
        builder.Services.AddSingleton<IWindowHandleProvider, WindowHandleProvider>();
        builder.Services.AddSingleton<IEsignInteraction, EsignInteraction>();
        builder.Services.AddSingleton<IEsignPreferences, EsignPreferences>();
        builder.Services.AddEsignBridge();

        return builder.Build();
    }

    /// <summary>
    /// App version (semver + optional commit metadata), i.e. what the build
    /// stamped into the assembly. Falls back to a -dev version for unstamped
    /// builds.
    /// </summary>
    public static string AssemblyVersion
    {
        get
        {
            // The "0.0.0-dev" fallback splits into three parts, so CurrentVersion gives
            // "0.0.0-dev" rather than an empty string.
            return Assembly.GetEntryAssembly()
                ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion
                ?? "0.0.0-dev";
        }
    }

    /// <summary>
    /// Version shown in the UI and release note (MAJOR.MINOR.PATCH; a
    /// non-zero build number in parentheses as a fourth element).
    /// </summary>
    public static string DisplayVersion => FormatDisplayVersion(AssemblyVersion);

    /// <summary>
    /// <paramref name="informationalVersion"/> is "MAJOR.MINOR.PATCH.build";
    /// a non-zero build number shows in parentheses. Commit metadata is
    /// never shown.
    /// </summary>
    public static string FormatDisplayVersion(string informationalVersion)
    {
        string clean = informationalVersion.Split('+')[0];
        string[] parts = clean.Split('.');
        if (parts.Length != 4)
        {
            return clean;
        }

        return parts[3] != "0"
            ? $"{parts[0]}.{parts[1]}.{parts[2]} ({parts[3]})"
            : $"{parts[0]}.{parts[1]}.{parts[2]}";
    }
}
