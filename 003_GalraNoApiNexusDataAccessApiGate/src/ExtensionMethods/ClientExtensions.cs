/*
 * Adds composable Where filters over Client queries, by company number, client id or name
 * fragment. Each filter returns a new query, and nothing runs until that query is enumerated.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

public static class ClientExtensions
{
    public static IQueryable<Client> WithCompanyNumber(this IQueryable<Client> query, string gcn)
    {
        // A null or empty number adds no filter, so callers can pass an optional value through
        // unchanged.
        if (String.IsNullOrEmpty(gcn))
        {
            return query;
        }

        return query.Where(a => a.CompanyNumber == gcn);
    }
    
    public static IQueryable<Client> WithCompanyNumber(this IQueryable<Client> query, int companyNumber)
    {
        // The number is turned into text for the comparison, so 42 matches "42" but not "042".
        return query.Where(a => a.CompanyNumber == companyNumber.ToString());
    }
    
    public static IQueryable<Client> WithClientId(this IQueryable<Client> query, Guid clientId)
    {
        return query.Where(a => a.ClientId == clientId);
    }

    public static IQueryable<Client> WithNameLike(this IQueryable<Client> query, string nameSearchString)
    {
        // Case-insensitive substring match, so "ltd" matches "North LTD".
        return query.Where(c => c.CompanyName.ToLower().Contains(nameSearchString.ToLower()));
    }
}
