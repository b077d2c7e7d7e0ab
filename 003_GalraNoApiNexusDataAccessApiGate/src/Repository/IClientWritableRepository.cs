/*
 * Extends the client reader with adding a client and saving one, which returns a Client.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IClientWritableRepository
		: IClientReadOnlyRepository
	{
		Client SaveClient(Client client);

		void AddClient(Client client);
	}
}
