/*
 * Reads sites through the read-only API gateway context. The static GetSites holds the query
 * shared with the writable repository and returns its input unchanged. Disposing releases the
 * context and nulls it, so a second Dispose call does nothing.
 */
using System.Linq;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;

public class SiteReadOnlyRepository : ISiteReadOnlyRepository
{
    private ApiGatewayReadOnlyDataContext _context;

    public SiteReadOnlyRepository(ApiGatewayReadOnlyDataContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The site query shared by the read-only and writable repositories.
    /// </summary>
    public static IQueryable<Site> GetSites(IQueryable<Site> sites)
    {
        return sites;
    }

    public IQueryable<Site> GetSites()
    {
        return GetSites(_context.Sites);
    }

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
}
