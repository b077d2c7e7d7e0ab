/*
 * Reads admin users, either as a query over all of them or one at a time by email.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IAdminReadOnlyRepository : IDisposable
    {
        IQueryable<AdminUser> GetAdmins();

        AdminUser GetByEmail(string email);
    }
}
