/*
 * Reads admin users through the read-only data context. Each query lives in a static method that
 * takes an IQueryable, and the instance methods hand it the context's Admins set. The writable
 * repository can then run the same query against its own context.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class AdminReadOnlyRepository : IAdminReadOnlyRepository
    {
        private ApiGatewayReadOnlyDataContext _context;

        public AdminReadOnlyRepository(ApiGatewayReadOnlyDataContext context )
        {
            _context = context;
        }
        /// <summary>
        /// SingleOrDefault returns null when no email matches and throws when two or more rows
        /// share the email.
        /// </summary>
        public static AdminUser GetByEmail(IQueryable<AdminUser> adminUsers, string email)
        {
            return adminUsers.SingleOrDefault(x => x.Email == email);
        }
        public AdminUser GetByEmail(string email)
        {
            return GetByEmail(_context.Admins, email);
        }
        public static IQueryable<AdminUser> GetAdmins(IQueryable<AdminUser> adminUsers)
        {
            return adminUsers;
        }
        public IQueryable<AdminUser> GetAdmins()
        {
            return GetAdmins(_context.Admins);
        }
        #region Clean up methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the context once and clears the field, so a repeated call does nothing; any
        /// query after this fails because the field is null.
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
