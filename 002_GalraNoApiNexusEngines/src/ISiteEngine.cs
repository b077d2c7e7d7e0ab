using GalraNo.Api.Nexus.ApiGateway.Models;

namespace GalraNo.Api.Nexus.Engines;

/// <summary>
/// Site contract. Implementations are disposable, so callers should release them after use.
/// </summary>
public interface ISiteEngine : IDisposable
{
    /// <summary>
    /// Retrieves the site with the specified ID.
    /// </summary>
    /// <param name="siteId">The ID of the site to retrieve.</param>
    /// <returns>The site with the specified ID.</returns>
    SiteModel? GetSiteByid(Guid siteId);

    /// <summary>
    /// Creates a site in the system.
    /// </summary>
    /// <param name="siteId">The ID of the site.</param>
    /// <param name="license">The license model representing the license details.</param>
    /// <param name="clientModel">The client model representing the client details.</param>
    /// <returns>The site model representing the created site.</returns>
    SiteModel CreateSite(Guid siteId, LicenseModel license, ClientModel clientModel);
    
    
    /// <summary>
    /// Retrieves the site ID associated with the specified client ID, server name, and database name.
    /// </summary>
    /// <param name="licenseClientId">The ID of the license client.</param>
    /// <param name="licenseServerName">The server name of the license.</param>
    /// <param name="licenseDatabaseName">The database name of the license.</param>
    /// <returns>The site ID associated with the specified client ID, server name, and database name.</returns>
    Guid GetSiteId(Guid licenseClientId, string licenseServerName, string licenseDatabaseName);
}
