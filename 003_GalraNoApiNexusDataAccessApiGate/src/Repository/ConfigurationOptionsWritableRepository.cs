/*
 * Exposes configuration option rows from the writable context using the read-only repository's
 * static query. It has no save method, so entities changed from its results are not written by
 * this class.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class ConfigurationOptionsWritableRepository : IConfigurationOptionsWritableRepository
    {
        private ApiGatewayWritableDataContext _context;

        public ConfigurationOptionsWritableRepository(ApiGatewayWritableDataContext context )
        {
            _context = context; 
        }

        public IQueryable<ConfigurationOptions> GetConfigurationOptions()
        {
            return ConfigurationOptionsReadOnlyRepository.GetConfigurationOptions(_context.ConfigurationOptions);
        }

        #region Clean up methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Once disposed, GetConfigurationOptions fails because the context field is null.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
        #endregion
    }
}
