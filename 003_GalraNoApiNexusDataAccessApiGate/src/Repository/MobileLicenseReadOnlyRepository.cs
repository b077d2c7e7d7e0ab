/*
 * Reads mobile licenses through the read-only context. The static query takes any IQueryable so
 * the writable repository reuses it. Dispose releases the context once, leaving later queries
 * without a context.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class MobileLicenseReadOnlyRepository : IMobileLicenseReadOnlyRepository
    {
        private ApiGatewayReadOnlyDataContext _context;
        public MobileLicenseReadOnlyRepository(ApiGatewayReadOnlyDataContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Returns the set unfiltered; filters the caller composes on it run as part of the same
        /// query.
        /// </summary>
        public static IQueryable<MobileLicense> GetMobileLicenses(IQueryable<MobileLicense> mobileLicenses)
        {
            return mobileLicenses;
        }
        public  IQueryable<MobileLicense> GetMobileLicenses()
        {
            return GetMobileLicenses(_context.MobileLicenses);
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
