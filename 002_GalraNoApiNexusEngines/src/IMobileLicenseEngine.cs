using GalraNo.Api.Nexus.ApiGateway.Models;

namespace GalraNo.Api.Nexus.Engines;

/// <summary>
/// Mobile license contract. Implementations are disposable, so callers should release them after
/// use.
/// </summary>
public interface IMobileLicenseEngine : IDisposable
{
    /// <summary>
    /// Deletes a specific license from the database.
    /// </summary>
    /// <param name="licenseId">The ID of the license to be deleted.</param>
    public void DeleteLicense(Guid licenseId);
    
    
    /// <summary>
    /// Marks the other licenses of a site as deleted.
    /// </summary>
    /// <param name="siteId">The ID of the site.</param>
    /// <param name="licenseKey">The license key.</param>
    public void SetOtherLicensesAsDeletedForSite(Guid siteId, string licenseKey);
    
    
    /// <summary>
    /// Retrieves a list of licenses for a specific site,
    /// which has been provided by it's license key that is actively used
    /// </summary>
    /// <param name="siteId">The unique identifier of the site.</param>
    /// <param name="licenseKey">The key of the license.</param>
    /// <returns>A list of licenses for the site.</returns>
    List<MobileLicenseModel> GetLicenses(Guid siteId, string licenseKey);

    /// <summary>
    /// Creates a new license for a site and adds it to the repository.
    /// </summary>
    /// <param name="license">The license model containing the license key, client ID, license count, and license ID.</param>
    /// <param name="siteModel">The site model containing the created on and created by information.</param>
    void CreateLicense(LicenseModel license, SiteModel siteModel);

    /// <summary>
    /// Retrieves a list of licenses with a specific license key.
    /// </summary>
    /// <param name="licenseKey">The license key for which to retrieve licenses.</param>
    /// <returns>A list of licenses with the specified license key.</returns>
    List<MobileLicenseModel> GetLicensesWithLicenseKey(string licenseKey);
    
    /// <summary>
    /// Retrieves a list of licenses for a specific site allowing to get multiple license types
    /// </summary>
    /// <param name="siteId">The unique identifier of the site for which to retrieve licenses.</param>
    /// <returns>A list of MobileLicenseModel objects representing the licenses.</returns>
    List<MobileLicenseModel> GetLicensesWithSiteId(Guid siteId);
    
    ///<summary>
    ///Adds a License
    ///</summary>
    /// <param name="license">The license to add.</param>
    void AddLicense(LicenseModel license);

    /// <summary>
    /// Fetches a single license by its ID. The return type is not nullable, so the contract gives
    /// no empty result for an unknown ID.
    /// </summary>
    LicenseModel GetLicenseById(Guid licenseId);
    /// <summary>
    /// Returns every license that belongs to one client, as a sequence that may be empty.
    /// </summary>
    IEnumerable<LicenseModel> GetLicensesWithClientId(Guid clientId);
    /// <summary>
    /// Returns the license of one product at a site, or null when that site has none for the
    /// product.
    /// </summary>
    MobileLicenseModel? GetProductLicenseWithSiteId(Guid siteId, string productId);
}
