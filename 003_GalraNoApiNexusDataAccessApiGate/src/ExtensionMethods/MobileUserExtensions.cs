/*
 * Adds Where filters over MobileUser queries by site, numeric user id, email, license state, name
 * fragment or mobile user id. Unlike the Site and MobileLicense filters, none of them skips an
 * empty argument, so every call narrows the query.
 */
using System;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

public static class MobileUserExtensions
{
    public static IQueryable<MobileUser> WithSiteId(this IQueryable<MobileUser> query, Guid siteId)
    {
        return query.Where(a => a.SiteId == siteId);
    }

    public static IQueryable<MobileUser> WithUserId(this IQueryable<MobileUser> query, int userId)
    {
        // The int id is matched against NgUserId, while WithMobileUserId matches the Guid
        // MobileUserId.
        return query.Where(a => a.NgUserId == userId);
    }

    public static IQueryable<MobileUser> WithEmailAddress(this IQueryable<MobileUser> query, string emailAddress)
    {
        // Exact comparison with no lowercasing, unlike the AdminUser user name filter.
        return query.Where(a => a.NgEmail == emailAddress);
    }

    public static IQueryable<MobileUser> WithActiveLicense(this IQueryable<MobileUser> query)
    {
        // NgLicensed is a nullable bool, and rows holding either null or false are excluded.
        return query.Where(a => a.NgLicensed != null && a.NgLicensed.Value);
    }

    public static IQueryable<MobileUser> WithNameLike(this IQueryable<MobileUser> query, string searchString)
    {
        return query.Where(a => a.Name.ToLower().Contains(searchString.ToLower()));
    }

    public static IQueryable<MobileUser> WithMobileUserId(this IQueryable<MobileUser> query, Guid mobileUserId)
    {
        return query.Where(a => a.MobileUserId == mobileUserId);
    }
}
