/*
 * Composable filters for ConfigurationOption queries: each method appends one equality Where to an
 * IQueryable, so chaining WithAppName and WithKeyName narrows to rows matching both, and nothing
 * runs until the query is enumerated.
 */
using System.Linq;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Extensions
{
  internal static class ConfigurationOptionExtensions
  {
    internal static IQueryable<ConfigurationOption> WithAppName(this IQueryable<ConfigurationOption> query, string appName)
    {
      return query.Where(@_ => @_.AppName == appName);
    }

    internal static IQueryable<ConfigurationOption> WithInstanceName(this IQueryable<ConfigurationOption> query, string instanceName)
    {
      return query.Where(@_ => @_.InstanceName == instanceName);
    }

    public static IQueryable<ConfigurationOption> WithKeyName(this IQueryable<ConfigurationOption> query, string keyName)
    {
      return query.Where(@_ => @_.KeyName == keyName);
    }
  }
}
