/*
 * Wraps a writable data context to read, add and remove MobileUser rows. Adding only stages an
 * entity until SaveChanges runs, while RemoveUser saves at once. The repository owns the context
 * and disposes it, after which the repository must not be used.
 */
using System;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;

public class UserWritableRepository : IUserWritableRepository
{
    /// <summary>
    /// Dispose sets this to null, so any call after disposal fails on the null reference.
    /// </summary>
    private ApiGatewayWritableDataContext _context;
    
    public UserWritableRepository(ApiGatewayWritableDataContext context)
    {
        _context = context;
    }


    public IQueryable<MobileUser> GetMobileUsers()
    {   
        // Reuses UserReadOnlyRepository's static query builder over this writable context's set.
        return UserReadOnlyRepository.GetMobileUsers(_context.MobileUsers);

    }

    public void AddMobileUsers(MobileUser mobileUser)
    {
        _context.MobileUsers.Add(mobileUser);
    }

    public void SaveChanges()
    {
        _context.SaveChanges();
    }

    public void RemoveUser(MobileUser user)
    {
        // Saving here also writes any adds still pending from AddMobileUsers.
        _context.MobileUsers.Remove(user);
        _context.SaveChanges();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Dispose(bool disposing)
    {
        // The null check makes a second Dispose call do nothing.
        if (_context != null)
        {
            _context.Dispose();
            _context = null;
        }
    }
}
