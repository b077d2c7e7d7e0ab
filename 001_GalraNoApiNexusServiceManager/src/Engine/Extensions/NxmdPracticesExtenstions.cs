/*
 * Adds filters for NxmdPractices rows by practice_id or by enterprise_id. Chaining both keeps only
 * rows that match on both, such as one practice within one enterprise.
 */
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    public static class NxmdPracticesExtenstions
    {
        public static IQueryable<NxmdPractices> WithPracticeId(this IQueryable<NxmdPractices> query, string practiceId) =>
            query.Where(_ => _.practice_id == practiceId);

        public static IQueryable<NxmdPractices> WithEnterpriseId(this IQueryable<NxmdPractices> query, string enterpriseId) =>
            query.Where(_ => _.enterprise_id == enterpriseId);
    }
}
