/*
 * Activates the site with a remote activation service, using the license client name, site id,
 * install id and GCN read from the database, plus environment-type state from a volatile cache.
 * ActivateSite uses the previous and latest environment types and the overwrite flag to decide
 * whether to send a null install id. When an activation sent that way succeeds, the stored
 * practices are deleted. The class also fetches a site by id and triggers a smart style URL
 * update, reporting progress steps 15 and 16.
 */
using Newtonsoft.Json;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Engines.Contracts;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Model;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ServiceManager.Common;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public class SiteManager : ISiteManager
    {
        private readonly IDatabaseEngine _databaseEngine;
        private readonly ISiteActivationManager _siteActivationManager;
        private readonly IProgress<ProgressReporting> _progress;
        private readonly ILicenseEngine _licenseEngine;
        private readonly ISmartStyleUrlManager _smartStyleUrlManager;
        private readonly IVolatileCache _cache;

        public SiteManager(IDatabaseEngine databaseEngine, ISiteActivationManager siteActivationManager, IProgress<ProgressReporting> progress,
             ILicenseEngine licenseEngine, ISmartStyleUrlManager smartStyleUrlManager, IVolatileCache cache)
        {
            _databaseEngine = databaseEngine;
            _siteActivationManager = siteActivationManager;
            _progress = progress;
            _licenseEngine = licenseEngine;
            _smartStyleUrlManager = smartStyleUrlManager;
            _cache = cache;
        }

        /// <summary>
        /// The "API" license key is decrypted only to get the client name. Cache strings that are
        /// missing become empty, which match no case in IsNewInstallId, so the stored install id is
        /// kept. siteId and any non-empty installId must parse as GUIDs, or the Guid constructor
        /// throws.
        /// </summary>
        public async Task<ActivationResult> ActivateSite(string databaseName, string databaseServerName, string environment, string environmentType, string ehrVersion)
        {
            string encryptedLicenseKey = _databaseEngine.GetEncryptedLicenseKey("API");
            LicenseModel licenseModel = _licenseEngine.Decrypt(encryptedLicenseKey);
            string siteId = _databaseEngine.GetSiteId();
            string installId = _databaseEngine.GetInstallId();
            int gcn = _databaseEngine.GetGcn();
            var previousEnvironmentType = _cache.Get<string>("PreviousEnvironmentType") ?? string.Empty;
            var latestEnvironmentType = _cache.Get<string>("LatestEnvironmentType") ?? string.Empty;
            var overwriteExistingConfiguration = _cache.Get<bool>("OverwriteExistingConfiguration");

            if (IsNewInstallId(previousEnvironmentType, latestEnvironmentType, overwriteExistingConfiguration))
                installId = null;
            
            _progress.Report(new ProgressReporting(15, "Activating Site", ServiceType.SuiteManager));
            var activationResult = await _siteActivationManager.SiteActivation(new Guid(siteId), gcn, licenseModel.ClientName, "SuiteManager", databaseName, databaseServerName, environment, environmentType, ehrVersion, string.IsNullOrEmpty(installId) == false ? new Guid(installId) : (Guid?)null).ConfigureAwait(false);
            if (activationResult != null && activationResult.IsSuccessful)
            {
                // The rule is checked again with the same inputs, so the practices are removed
                // only when activation succeeded without an install id.
                if (IsNewInstallId(previousEnvironmentType, latestEnvironmentType, overwriteExistingConfiguration))
                    _databaseEngine.DeleteNxmdPractices();
            }
            return activationResult;
        }

        /// <summary>
        /// Returns true for Production→Production without overwrite, Non Production→Non Production
        /// with overwrite, and any change between the two types. For example, Production→Production
        /// with overwrite true returns false, so the existing install id is sent.
        /// </summary>
        private bool IsNewInstallId(string previousEnvironmentType, string latestEnvironmentType, bool overwriteExistingConfiguration)
        {
            //New install id is generated for the following scenarios
            if (previousEnvironmentType.Equals("Production", StringComparison.OrdinalIgnoreCase) && latestEnvironmentType.Equals("Production", StringComparison.OrdinalIgnoreCase) && overwriteExistingConfiguration == false   //PROD-> PROD+ No
                || (previousEnvironmentType.Equals("Non Production", StringComparison.OrdinalIgnoreCase) && latestEnvironmentType.Equals("Non Production", StringComparison.OrdinalIgnoreCase) && overwriteExistingConfiguration == true) //NON-> NON+ Yes
                || (previousEnvironmentType.Equals("Production", StringComparison.OrdinalIgnoreCase) && latestEnvironmentType.Equals("Non Production", StringComparison.OrdinalIgnoreCase))  //PROD->NON
                || (previousEnvironmentType.Equals("Non Production", StringComparison.OrdinalIgnoreCase) && latestEnvironmentType.Equals("Production", StringComparison.OrdinalIgnoreCase))  //NON->PROD
                )
                return true;
                
            return false;
        }


        /// <summary>
        /// siteId must be a GUID string, or the Guid constructor throws FormatException before any
        /// remote call.
        /// </summary>
        public async Task<SiteModel> GetSiteById(string siteId, string authKey)
        {
            return await _siteActivationManager.GetSiteById(new Guid(siteId), authKey).ConfigureAwait(false);
        }

        public void UpdateSmartStyleUrl()
        {
            // Step 16 is reported before the update runs, so it still shows if the update throws.
            _progress.Report(new ProgressReporting(16, "Updating smart style URL", ServiceType.SuiteManager));
            _smartStyleUrlManager.UpdateSmartStyleUrl();
        }
    }
}
