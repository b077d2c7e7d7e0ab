using System.Threading.Tasks;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface ISiteManager
    {
        /// <summary>
        /// Registers the site with the cloud for the given environment and returns the result.
        /// </summary>
        Task<ActivationResult> ActivateSite(string databaseName, string databaseServerName, string environment,
            string environmentType, string ehrVersion);

        /// <summary>
        /// Updates SmartStyleUrl in the current environment
        /// </summary>
        void UpdateSmartStyleUrl();

        /// <summary>
        /// Gets a site by it's id
        /// </summary>
        /// <param name="siteId">Site ID</param>
        /// <param name="authKey">Authkey to authorize the request</param>
        Task<SiteModel> GetSiteById(string siteId, string authKey);
    }
}
