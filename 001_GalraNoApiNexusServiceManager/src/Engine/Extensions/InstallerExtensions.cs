/*
 * Adds one filter per key column of ConfigurationOption. Chaining WithAppName, WithInstanceName
 * and WithKeyName narrows a query to at most one row, because those three columns together form
 * the table's key.
 */
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    internal static class InstallerExtensions
    {
        internal static IQueryable<ConfigurationOption> WithAppName(this IQueryable<ConfigurationOption> query, string appName)
               => query.Where(_ => _.AppName == appName);

        internal static IQueryable<ConfigurationOption> WithInstanceName(this IQueryable<ConfigurationOption> query, string instanceName)
                   => query.Where(_ => _.InstanceName == instanceName);

        public static IQueryable<ConfigurationOption> WithKeyName(this IQueryable<ConfigurationOption> query, string keyName)
                   => query.Where(_ => _.KeyName == keyName);
    }
}
