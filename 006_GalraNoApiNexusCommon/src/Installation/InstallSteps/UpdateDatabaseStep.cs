/*
 * Passes the whole context to the service's own database update on install, and to its uninstall
 * update on revert. What gets written is decided by the service.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class UpdateDatabaseStep : IUpdateDatabaseStep 
    {
        private readonly IInstallDataAccess _installDataAccess;
        private readonly IInstallConfigurationHelper _installConfigurationHelper;

        public UpdateDatabaseStep(IInstallDataAccess installDataAccess, IInstallConfigurationHelper installConfigurationHelper)
        {
            _installDataAccess = installDataAccess;
            _installConfigurationHelper = installConfigurationHelper;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            // The service receives the full context, so it can read anything earlier steps stored
            // there.
            request.Service.UpdateDatabaseOnInstall(request);

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            // This runs during both uninstall and rollback of a failed install, because
            // ProcessComponent calls Revert in both cases.
            request.Service.UpdateDatabaseOnUninstall(request);
            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Updating Installation Configuration"; } }
        public string UninstallMessage { get { return "Updating installation configuration"; } }
        public int Progress { get; set; }
    }
}
