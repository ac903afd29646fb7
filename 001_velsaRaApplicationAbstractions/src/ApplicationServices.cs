using Microsoft.Extensions.DependencyInjection;

namespace velsaRa.Application;

public static class ApplicationServices
{
    /// <summary>
    /// Registers the application layer. It holds contracts, records and static rules only, so
    /// there is nothing to register; the call keeps the host's layer order.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        return services;
    }
}
