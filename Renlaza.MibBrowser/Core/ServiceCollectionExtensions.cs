/*
 * Registers the core services; the MIB manager is one shared instance, so its loaded tree lives as
 * long as the container.
 */
using Renlaza.MibBrowser.MibParse;
using Renlaza.MibBrowser.SnmpDiscovery;
using Microsoft.Extensions.DependencyInjection;

namespace Renlaza.MibBrowser.Core;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMibBrowserCore(this IServiceCollection services)
    {
        services.AddSingleton<IMibManager, MibManager>();
        services.AddScoped<ISnmpPoller, SnmpPoller>();
        return services;
    }
}
