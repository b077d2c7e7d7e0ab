namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	/// <summary>
	/// Options read through the writable connection.
	/// </summary>
	public interface IConfigurationOptionsWritableRepository : IConfigurationOptionsReadOnlyRepository
    {
    }
}
