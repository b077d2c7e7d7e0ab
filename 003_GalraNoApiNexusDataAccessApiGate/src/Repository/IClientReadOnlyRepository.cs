/*
 * Reads clients, either as a query over all of them or one by company number.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IClientReadOnlyRepository
        : IDisposable
    {
	    IQueryable<Client> GetClients();

        Client GetClient(string companyNumber);
    }
}
