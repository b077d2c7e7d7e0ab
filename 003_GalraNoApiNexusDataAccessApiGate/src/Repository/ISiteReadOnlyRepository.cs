/*
 * Disposable read access to sites as one query over all of them.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface ISiteReadOnlyRepository : IDisposable
    {
        IQueryable<Site> GetSites();
    }
}
