/*
 * Extends the user reader with adding and removing a user, plus a separate SaveChanges call.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IUserWritableRepository : IUserReadOnlyRepository
    {
        void AddMobileUsers(MobileUser mobileUser);

        void SaveChanges();

        void RemoveUser(MobileUser user);
    }
}
