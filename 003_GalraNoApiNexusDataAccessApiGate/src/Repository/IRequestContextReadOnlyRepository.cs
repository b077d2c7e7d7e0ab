/*
 * Queries request contexts by email or by site id; the site id is passed as a string, not a Guid.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public interface IRequestContextReadOnlyRepository : IDisposable
    {
        IQueryable<RequestContext> GetRequestContextForEmail(string email);

        IQueryable<RequestContext> GetRequestContextForSiteId(string siteId);
    }
}
