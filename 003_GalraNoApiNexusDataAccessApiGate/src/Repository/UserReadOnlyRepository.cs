/*
 * Gives read-only access to mobile users from a read-only data context. The instance
 * GetMobileUsers hands the context's MobileUsers set to the static overload and returns the result
 * as a deferred query that callers can filter before it runs. Dispose releases the context and
 * clears the field, so repeat calls do nothing.
 */
using System.Linq;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;

public class UserReadOnlyRepository : IUserReadOnlyRepository
{
    #region Properties

    private ApiGatewayReadOnlyDataContext _context;

    #endregion

    #region Constructor

    public UserReadOnlyRepository(
        ApiGatewayReadOnlyDataContext context)
    {
        _context = context;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the mobile users.
    /// </summary>
    /// <param name="mobileUsers">The mobile users.</param>
    /// <returns></returns>
    public static IQueryable<MobileUser> GetMobileUsers(IQueryable<MobileUser> mobileUsers)
    {
        // No filter is applied, and because the method is static, a set from any other source can
        // be passed in the same way.
        return mobileUsers;
    }

    public IQueryable<MobileUser> GetMobileUsers()
    {
        return GetMobileUsers(_context.MobileUsers);
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);

        System.GC.SuppressFinalize(this);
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
