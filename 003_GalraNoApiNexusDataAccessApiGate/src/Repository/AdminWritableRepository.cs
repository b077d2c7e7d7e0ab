/*
 * Reads and changes admin users through the writable data context, reusing the read-only
 * repository's static queries. Add only stages an insert, and Save writes every staged change in
 * one SaveChanges; SaveUser, AddUser and Delete each save at once.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class AdminWritableRepository : IAdminWritableRepository
    {
        private ApiGatewayWritableDataContext _context;
        public AdminWritableRepository( ApiGatewayWritableDataContext context )
        {
            _context = context; 
        }
        public AdminUser GetByEmail(string email)
        {
            return AdminReadOnlyRepository.GetByEmail(_context.Admins, email);
        }
        public IQueryable<AdminUser> GetAdmins()
        {
           return AdminReadOnlyRepository.GetAdmins(_context.Admins);
        }
        /// <summary>
        /// Only stages the user; nothing reaches the database until Save or another saving method
        /// runs.
        /// </summary>
        public void Add( AdminUser user )
        {
            _context.Admins.Add( user );        }
        /// <summary>
        /// Upserts by UserId: an existing row is updated, otherwise a new row with the caller's
        /// UserId is added, and then Email, Enabled and Name are copied onto it.
        /// </summary>
        public AdminUser SaveUser(AdminUser user)
        {
            var updatedUser = _context.Admins.Where( u => u.UserId == user.UserId ).SingleOrDefault();
            if ( updatedUser == null )
            {
                updatedUser = new AdminUser {UserId = user.UserId };
                _context.Admins.Add(updatedUser);
            }
            updatedUser.Email = user.Email;
            updatedUser.Enabled = user.Enabled;
            updatedUser.Name = user.Name;
            // A null or blank password leaves the stored one as it is, so an edit without a
            // password keeps the old one; a new user saved this way keeps the entity's default
            // Password value.
            if (!String.IsNullOrWhiteSpace(user.Password))
            {
                updatedUser.Password = user.Password;

            }
            
            
            _context.SaveChanges();
            return updatedUser;
        }

        public AdminUser AddUser( AdminUser request )
        {
            var added = _context.Admins.Add( request ); 
            _context.SaveChanges();
            // After SaveChanges the tracked entry's entity carries any values the database
            // generated for the insert.
            return added.Entity;
        }
        public void Delete(int userId)
        {
            // A userId with no row is ignored without error; SingleOrDefault throws if the id
            // matches more than one row.
            var user = _context.Admins.Where( u => u.UserId == userId ).SingleOrDefault();
            if ( user != null )
            {
                _context.Admins.Remove( user );
                _context.SaveChanges();
            }
        }
        public void Save()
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
