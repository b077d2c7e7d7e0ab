/*
 * Adds optional Where filters over Site queries. Each one returns the query untouched when its
 * argument is Guid.Empty, null or empty, and otherwise adds an exact equality test. Calls can
 * therefore be chained with whatever values a caller has;
 * WithClientId(Guid.Empty).WithServerName("db1") filters by server name only.
 */
using System;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

public static class SiteExtensions
{
    public static IQueryable<Site> WithSiteId(this IQueryable<Site> query, Guid siteId)
    {
        if (siteId == Guid.Empty)
        {
            return query;
        }

        return query.Where(a => a.SiteId == siteId);
    }


    public static IQueryable<Site> WithClientId(this IQueryable<Site> query, Guid clientId)
    {
        if (clientId == Guid.Empty)
        {
            return query;
        }

        return query.Where(a => a.ClientId == clientId);
    }

    public static IQueryable<Site> WithServerName(this IQueryable<Site> query, string serverName)
    {
        if (string.IsNullOrEmpty(serverName))
        {
            return query;
        }

        return query.Where(a => a.ServerName == serverName);
    }
    
    public static IQueryable<Site> WithDatabaseName(this IQueryable<Site> query, string databaseName)
    {
        if (string.IsNullOrEmpty(databaseName))
        {
            return query;
        }

        // Server and database names are tested separately, so matching a site by both needs both
        // calls.
        return query.Where(a => a.DatabaseName == databaseName);
    }
}
