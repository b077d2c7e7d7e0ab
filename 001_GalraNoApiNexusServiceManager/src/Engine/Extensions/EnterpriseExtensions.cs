/*
 * Adds a filter that keeps enterprises whose delete_ind equals the given value; it runs only when
 * the query is enumerated.
 */
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    public static class EnterpriseExtensions
    {
        public static IQueryable<Enterprise> WithDeleteInd(this IQueryable<Enterprise> query, string deleteInd) =>
            query.Where(_ => string.Equals(_.delete_ind, deleteInd));
    }
}
