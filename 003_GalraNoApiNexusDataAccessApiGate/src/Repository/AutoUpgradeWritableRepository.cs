/*
 * Lists, stages and saves auto-upgrade rows through the writable context. Create and Delete only
 * mark changes in the context; all of them are written together by awaiting Save, which has to
 * happen before Dispose.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class AutoUpgradeWritableRepository : IAutoUpgradeWritableRepository
    {
        private ApiGatewayWritableDataContext _context;

        public AutoUpgradeWritableRepository(ApiGatewayWritableDataContext context )
        {
            _context = context; 
        }

        public IQueryable<AutoUpgrade> GetAllAutoUpgrades()
        {
            return AutoUpgradeReadOnlyRepository.GetAllAutoUpgrades(_context.AutoUpgrades);
        }

        public void Delete(AutoUpgrade upgrade)
        {
            _context.AutoUpgrades.Remove(upgrade);
        }
        public void Create(AutoUpgrade upgrade)
        {
            _context.AutoUpgrades.Add(upgrade);
        }

        public async Task Save()
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            await _context.SaveChangesAsync().ConfigureAwait(false);
        }
        #region Clean up methods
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
        #endregion
    }
}
