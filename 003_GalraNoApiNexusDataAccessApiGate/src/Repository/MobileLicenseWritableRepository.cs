/*
 * Manages mobile licenses through the writable context, reusing the read-only repository's query.
 * Add, SaveLicense and Delete save at once. Update saves whatever changes the context already
 * tracks, such as edits to entities read through GetMobileLicenses.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class MobileLicenseWritableRepository : IMobileLicenseWritableRepository
    {
        private ApiGatewayWritableDataContext _context;
        public MobileLicenseWritableRepository(ApiGatewayWritableDataContext context)
        {
            _context = context ;
        }
        public IQueryable<MobileLicense> GetMobileLicenses()
        {
            return MobileLicenseReadOnlyRepository.GetMobileLicenses(_context.MobileLicenses);
        }
        public void Add(MobileLicense mobileLicense)
        {
            _context.MobileLicenses.Add(mobileLicense);
            _context.SaveChanges();
        }
        /// <summary>
        /// Upserts by LicenseId and copies every listed field from the argument, so fields left
        /// unset on it overwrite the stored values.
        /// </summary>
        public MobileLicense SaveLicense(MobileLicense mobileLicense)
        {
            var license = _context.MobileLicenses.Where(l => l.LicenseId == mobileLicense.LicenseId).SingleOrDefault();
            if (license == null)
            {
                // A missing license gets a new random LicenseId, not the one passed in, so callers
                // must use the returned entity's id; for example, saving a license whose id X has
                // no row creates a row with some other id Y.
                license = new MobileLicense() { LicenseId = Guid.NewGuid() };
                _context.MobileLicenses.Add(license);
            }
            license.ActivationDatetime = mobileLicense.ActivationDatetime;
            license.ClientId = mobileLicense.ClientId;
            license.DatabaseName = mobileLicense.DatabaseName;
            license.Deleted = mobileLicense.Deleted;
            license.ExpirationDatetime = mobileLicense.ExpirationDatetime;
            license.LicensedLimit = mobileLicense.LicensedLimit;
            license.LicenseKey = mobileLicense.LicenseKey;
            // ModifyTimestamp comes from the local clock, while ModifiedBy is taken from the
            // caller.
            license.ModifyTimestamp = DateTime.Now;
            license.ModifiedBy = mobileLicense.ModifiedBy;
            license.ProductId = mobileLicense.ProductId;
            license.ServerName = mobileLicense.ServerName;
            license.SiteId = mobileLicense.SiteId;
            _context.SaveChanges();
            return license;
        }

        /// <summary>
        /// Removes the license and saves at once, unlike the auto-upgrade repository, which only
        /// stages deletes.
        /// </summary>
        public void Delete(MobileLicense license)
        {
            _context.MobileLicenses.Remove(license);
            _context.SaveChanges();
        }

        /// <summary>
        /// Persists changes made directly to tracked licenses without adding or removing any.
        /// </summary>
        public void Update()
        {
            _context.SaveChanges();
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
