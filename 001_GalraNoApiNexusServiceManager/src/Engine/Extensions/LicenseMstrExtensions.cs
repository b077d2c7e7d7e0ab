/*
 * Adds a filter that keeps license master entries whose product_id equals the given product id,
 * for chaining with other query steps.
 */
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    public static class LicenseMstrExtensions
    {
        public static IQueryable<LicenseMasterEntry> WithProductId(this IQueryable<LicenseMasterEntry> query, string productId) =>
            query.Where(_ => _.product_id == productId);
    }
}
