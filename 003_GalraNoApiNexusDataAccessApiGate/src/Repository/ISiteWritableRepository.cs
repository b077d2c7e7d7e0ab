/*
 * Extends the site reader with adding a site and an Update that takes no arguments.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface ISiteWritableRepository : ISiteReadOnlyRepository
    {
        void AddSite(Site site);

        void Update();
    }
}
