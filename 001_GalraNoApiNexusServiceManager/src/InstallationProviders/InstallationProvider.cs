using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Installation.Providers;
using System;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.ServiceManager.InstallationProviders
{
    /// <summary>
    /// Contract for currnet install provider
    /// </summary>
    public interface IInstallProvider
    {
        /// <summary>
        /// Begin installation process as an async task
        /// </summary>
        Task BeginInstallation();

        /// <summary>
        /// Get environment type.
        /// ENVIRONMENT can be TEST, DEMO, PROD or SE
        /// ENVIRONMENTTYPE can be any of TEST, DEMO, PROD or INTERNAL
        /// </summary>
        /// <param name="siteId">Site ID</param>
        /// <param name="authKey">Authkey used for authorization</param>
        /// <returns>site model (empty or with information if it was fetched)</returns>
        Task<SiteModel> GetEnvironmentType(string siteId, string authKey);
    }

    public interface IUninstallProvider
    {
        /// <summary>
        /// Uninstalls services
        /// </summary>
        /// <param name="progress">reporting progress to allow user feedback</param>
        Task BeginUninstallation(IProgress<ProgressReporting> progress);

        /// <summary>
        /// Task to uninstall services
        /// </summary>
        /// <param name="installerErrors">Error of selected options</param>
        Task UninstallServices(InstallationErrorResult installerErrors);
    }

}
