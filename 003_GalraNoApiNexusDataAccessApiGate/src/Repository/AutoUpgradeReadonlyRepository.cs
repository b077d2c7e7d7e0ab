/*
 * Reads auto-upgrade rows through the read-only context. The static query takes any IQueryable, so
 * the writable repository reuses it against its own context. Disposing releases the context once,
 * and later calls have no context to query.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class AutoUpgradeReadOnlyRepository : IAutoUpgradeReadOnlyRepository
    {
        private ApiGatewayReadOnlyDataContext _context;

        public AutoUpgradeReadOnlyRepository(ApiGatewayReadOnlyDataContext context )
        {
            _context = context;
        }
        /// <summary>
        /// Returns the set unfiltered; callers compose their own filters, which run in the database
        /// when the set is a database query.
        /// </summary>
        public static IQueryable<AutoUpgrade> GetAllAutoUpgrades(IQueryable<AutoUpgrade> autoUpgrades)
        {
            return autoUpgrades;
        }
        public IQueryable<AutoUpgrade> GetAllAutoUpgrades()
        {
            return GetAllAutoUpgrades(_context.AutoUpgrades);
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
