/*
 * Adds writes to the admin reader: adding, saving and deleting users by id, with a separate Save
 * call.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IAdminWritableRepository : IAdminReadOnlyRepository, IDisposable
    {
        void Add(AdminUser user);

        AdminUser SaveUser(AdminUser user);

        AdminUser AddUser(AdminUser user);

        void Delete(int userId);

        void Save();
    }
}
