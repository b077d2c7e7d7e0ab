/*
 * Reads configuration option rows through the read-only context. The static method returns the
 * given set unchanged so the writable repository can share it, and the instance method passes in
 * the context's ConfigurationOptions set. Dispose releases the context once and nulls the field,
 * so a second call does nothing.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class ConfigurationOptionsReadOnlyRepository : IConfigurationOptionsReadOnlyRepository
    {
        private ApiGatewayReadOnlyDataContext _context;

        public ConfigurationOptionsReadOnlyRepository(ApiGatewayReadOnlyDataContext context )
        {
            _context = context;
        }
        public static IQueryable<ConfigurationOptions> GetConfigurationOptions(IQueryable<ConfigurationOptions> configurationOptions)
        {
            return configurationOptions;
        }
        public IQueryable<ConfigurationOptions> GetConfigurationOptions()
        {
            return GetConfigurationOptions(_context.ConfigurationOptions);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose(bool disposing)
        {
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
    }
}
