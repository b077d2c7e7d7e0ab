/*
 * Adds three case-insensitive equality filters, one for each part of the ConfigurationOptions key.
 * Chaining all three, as query.WithAppName(a).WithInstanceName(i).WithKeyName(k), narrows the
 * table to the options stored under that app, instance and key.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

public static class ConfigurationOptionsExtensions
{
    public static IQueryable<ConfigurationOptions> WithAppName(this IQueryable<ConfigurationOptions> query,
        string appName)
    {
        // Comparison ignores case.
        return query.Where(a => a.AppName.ToLower() == appName.ToLower());
    }

    public static IQueryable<ConfigurationOptions> WithInstanceName(this IQueryable<ConfigurationOptions> query,
        string instanceName)
    {
        // Lowercases both sides as WithAppName does, so "Prod" and "prod" select the same rows.
        return query.Where(a => a.InstanceName.ToLower() == instanceName.ToLower());
    }

    public static IQueryable<ConfigurationOptions> WithKeyName(this IQueryable<ConfigurationOptions> query,
        string keyName)
    {
        return query.Where(a => a.KeyName.ToLower() == keyName.ToLower());
    }
}
