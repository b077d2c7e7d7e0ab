/*
 * Adds a filter that keeps NxmdEnterprise rows for one enterprise_id; the comparison runs when the
 * query is enumerated.
 */
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    public static class NxmdEnterprisesExtensions
    {
        public static IQueryable<NxmdEnterprise> WithEnterpriseId(this IQueryable<NxmdEnterprise> query, string enterpriseId) =>
            query.Where(_ => _.enterprise_id == enterpriseId);
    }
}
