using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Providers;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using GalraNo.Api.Nexus.ServiceManager.Common.Providers;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Factories.ConnectionFactories;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Properties;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Windows.Forms;
using System.Security;
using System.ServiceProcess;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;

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
