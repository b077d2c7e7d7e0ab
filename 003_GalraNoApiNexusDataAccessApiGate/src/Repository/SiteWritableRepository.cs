/*
 * Reads and writes sites through one writable data context. GetSites passes the context's Sites
 * set to the static SiteReadOnlyRepository.GetSites helper, so reads here and in the read-only
 * repository go through one query path. AddSite and Update both commit with SaveChanges. Update
 * takes no argument and saves whatever edits the context is tracking, so sites to change should be
 * loaded through GetSites on this same instance.
 */
using System.Linq;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;

public class SiteWritableRepository : ISiteWritableRepository
{
    #region Properties

    private ApiGatewayWritableDataContext _context;

    private readonly GalraNo.Api.Common.Logger.ILogger _logger;

    #endregion

    #region Constructor

    public SiteWritableRepository(
        ApiGatewayWritableDataContext context,
        GalraNo.Api.Common.Logger.ILogger logger)
    {
        _context = context;

        _logger = logger;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the list of sites.
    /// </summary>
    /// <returns></returns>
    public IQueryable<Site> GetSites()
    {
        return SiteReadOnlyRepository.GetSites(_context.Sites);
    }

    /// <summary>
    /// Adds the site.
    /// </summary>
    /// <param name="site">The site.</param>
    public void AddSite(Site site)
    {
        _context.Sites.Add(site);
        _context.SaveChanges();
    }

    public void Update()
    {
        _context.SaveChanges();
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
            // Clearing the field makes a second Dispose call a no-op, but any other member called
            // afterwards dereferences null.
            _context = null;
        }
    }

    #endregion
}
