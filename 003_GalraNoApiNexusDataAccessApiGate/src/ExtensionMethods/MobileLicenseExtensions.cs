/*
 * Adds Where filters over MobileLicense queries. Most of them treat an empty argument (null or
 * empty string, or Guid.Empty) as no filter, so a caller can chain them with optional values and
 * only the supplied ones narrow the result. WithSiteId is the one filter whose argument is always
 * applied.
 */
using System;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

public static class MobileLicenseExtensions
{
    public static IQueryable<MobileLicense> WithLicenseKey(this IQueryable<MobileLicense> query, string licenseKey)
    {
        if (string.IsNullOrEmpty(licenseKey))
        {
            return query;
        }

        return query.Where(a => a.LicenseKey == licenseKey);
    }


    public static IQueryable<MobileLicense> WithSiteId(this IQueryable<MobileLicense> query, Guid siteId)
    {
        // Applied even for Guid.Empty. Rows whose SiteId is null never equal the argument.
        return query.Where(a => a.SiteId == siteId);
    }

    public static IQueryable<MobileLicense> WithLicenseId(this IQueryable<MobileLicense> query, Guid licenseId)
    {
        if (licenseId == Guid.Empty)
        {
            return query;
        }

        return query.Where(a => a.LicenseId == licenseId);
    }

    public static IQueryable<MobileLicense> WithClientId(this IQueryable<MobileLicense> query, Guid clientId)
    {
        if (clientId == Guid.Empty)
        {
            return query;
        }

        return query.Where(a => a.ClientId == clientId);
    }

    public static IQueryable<MobileLicense> WithActiveLicensesOnly(this IQueryable<MobileLicense> query)
    {
        // Compares both datetimes with the current local time: activation must already have passed
        // and expiration must still lie ahead. Rows flagged deleted are dropped regardless of
        // their dates.
        return query.Where(l => l.ActivationDatetime <= DateTime.Now &&
                                l.ExpirationDatetime > DateTime.Now &&
                                l.Deleted == false);
    }

    public static IQueryable<MobileLicense> WithProductId(this IQueryable<MobileLicense> query, string productId)
    {
        // Whitespace-only ids such as "  " are skipped too, unlike the string filters above, which
        // skip only null or empty.
        if (string.IsNullOrWhiteSpace(productId))
        {
            return query;
        }

        // Case-insensitive match, e.g. "ABC" matches "abc".
        return query.Where(l => l.ProductId.ToLower() == productId.ToLower());
    }
}
