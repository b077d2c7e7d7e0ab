/*
 * Does nothing on install. On revert it asks the service to configure its external process after
 * uninstall.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class ExternalProcessConfigurationStep : IExternalProcessConfigurationStep 
    {
        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            request.Service.ConfigureExternalProcessAfterUninstall();

            return new DeploymentProcessState();
        }
        /// <summary>
        /// This is null, so the progress report ProcessComponent sends before this step's install
        /// carries no text.
        /// </summary>
        public string InstallMessage { get; }
        public string UninstallMessage { get { return "Shutting down external processes"; } }
        public int Progress { get; set; }
    }
}
