/*
 * Disposable read access to mobile users as one query over all of them.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IUserReadOnlyRepository : IDisposable
    {
        IQueryable<MobileUser> GetMobileUsers();
    }
}
