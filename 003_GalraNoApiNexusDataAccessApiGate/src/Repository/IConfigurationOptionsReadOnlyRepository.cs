/*
 * Disposable read access to configuration options, exposed as one query over all rows.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IConfigurationOptionsReadOnlyRepository
        : IDisposable
    {
        IQueryable<ConfigurationOptions> GetConfigurationOptions();
    }
}
