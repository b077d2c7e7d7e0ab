/*
 * Adds filters that keep Practice rows whose delete_ind or practice_name equals the given value.
 * Both can be chained, and the name test is an equality test rather than a partial match.
 */
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    public static class PracticeExtensions
    {
        public static IQueryable<Practice> WithDeleteInd(this IQueryable<Practice> query, string deleteInd) =>
            query.Where(_ => string.Equals(_.delete_ind, deleteInd));

        public static IQueryable<Practice> WithPracticeName(this IQueryable<Practice> query, string practiceName) => query.Where(_ => string.Equals(_.practice_name, practiceName));
    }
}
