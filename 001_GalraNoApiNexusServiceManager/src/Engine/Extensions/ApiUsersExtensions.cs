/*
 * Adds a composable filter that keeps only ApiUsers entries whose ProductId equals the given
 * product id.
 */
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    internal static class ApiUsersExtensions
    {
        internal static IQueryable<ApiUsers> WithProductId(this IQueryable<ApiUsers> query, string productId)
            => query.Where(_ => _.ProductId == productId);
    }
}
