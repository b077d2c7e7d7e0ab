using System.Configuration;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    /// <summary>
    /// Builds the OIDs ServiceUserManager stores for a practice's interface to the patient API
    /// (external system 80310): the site's identity source without a practice, a practice's
    /// document source with one.
    /// </summary>
    public class OidBuilderManager : IOidBuilderManager
    {
        internal const int PatientApiExternalSystemId = 80310;

        private readonly IOidBuilderEngine _oidBuilderEngine;
        private readonly ICurrentEnvironment _currentEnvironment;

        public OidBuilderManager(IOidBuilderEngine oidBuilderEngine, ICurrentEnvironment currentEnvironment)
        {
            _oidBuilderEngine = oidBuilderEngine;
            _currentEnvironment = currentEnvironment;
        }

        /// <summary>
        /// The OID root, its version and the vendor's id are the product's registration and come
        /// from the appSettings OidRoot, OidVersion and OidVendorId; without them the engine refuses
        /// the OID.
        /// </summary>
        public string GenerateOid(string siteId, int gcn, string enterpriseId, string practiceId = null)
        {
            int.TryParse(ConfigurationManager.AppSettings["OidVersion"], out var version);

            // The same environment names InstallProvider maps for site activation.
            var environment = _currentEnvironment.GetCurrentEnvironment().Environment.ToLower() switch
            {
                "staging2" => EnvironmentEnum.Staging,
                "staging" => EnvironmentEnum.Test,
                "development" => EnvironmentEnum.Internal,
                "localenvironment" => EnvironmentEnum.Internal,
                _ => EnvironmentEnum.Production
            };

            return _oidBuilderEngine.GenerateOid(new Oid
            {
                Root = ConfigurationManager.AppSettings["OidRoot"],
                Version = version,
                VendorId = ConfigurationManager.AppSettings["OidVendorId"],
                Environment = environment,
                SiteId = siteId,
                ModelId = gcn.ToString(),
                ExternalSystemId = PatientApiExternalSystemId,
                Role = RoleEnum.Actor,
                Actor = practiceId == null ? ActorEnum.IdentitySource : ActorEnum.DocumentSource,
                PracticeId = practiceId
            });
        }
    }
}
