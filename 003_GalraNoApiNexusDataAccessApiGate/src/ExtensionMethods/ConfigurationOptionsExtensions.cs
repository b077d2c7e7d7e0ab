using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

/// <summary>
/// Filters over the composite key of app, instance and key name; applying all three selects at most
/// one row.
/// </summary>
public static class ConfigurationOptionsExtensions
{
    public static IQueryable<ConfigurationOptions> WithAppName(this IQueryable<ConfigurationOptions> query,
        string appName)
    {
        // Comparison ignores case under the current culture, so results can depend on the thread's
        // culture when evaluated in memory.
        return query.Where(a => a.AppName.Equals(appName, StringComparison.CurrentCultureIgnoreCase));
    }

    public static IQueryable<ConfigurationOptions> WithInstanceName(this IQueryable<ConfigurationOptions> query,
        string instanceName)
    {
        return query.Where(a => a.InstanceName.Equals(instanceName, StringComparison.CurrentCultureIgnoreCase));
    }

    public static IQueryable<ConfigurationOptions> WithKeyName(this IQueryable<ConfigurationOptions> query,
        string keyName)
    {
        return query.Where(a => a.KeyName.Equals(keyName, StringComparison.CurrentCultureIgnoreCase));
    }
}
