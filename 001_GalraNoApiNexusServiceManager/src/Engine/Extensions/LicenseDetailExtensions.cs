/*
 * Adds filters over LicenseDetail rows by product_id, limit_id and limit_value, for chaining onto
 * one query.
 */
using System.Collections.Generic;
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    public static class LicenseDetailExtensions
    {
        /// <summary>
        /// Compares the given user id with limit_value, so it keeps detail rows whose limit value
        /// is that user id.
        /// </summary>
        public static IQueryable<LicenseDetail> WithUserId(this IQueryable<LicenseDetail> query, string userId)
            => query.Where(_ => string.Equals(_.limit_value, userId));

        /// <summary>
        /// Keeps rows whose limit_value is any entry in the list; an empty list keeps no rows.
        /// </summary>
        public static IQueryable<LicenseDetail> WithUserIds(this IQueryable<LicenseDetail> query, List<string> userIds) => query.Where(_ => userIds.Contains(_.limit_value));
        public static IQueryable<LicenseDetail> WithProductId(this IQueryable<LicenseDetail> query, string productId) => query.Where(x => x.product_id == productId);
        public static IQueryable<LicenseDetail> WithLimitId(this IQueryable<LicenseDetail> query, string limitId) => query.Where(x => x.limit_id == limitId);
    }
}
