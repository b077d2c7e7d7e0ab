/*
 * Before the service is registered, has it write the database settings, product version, service
 * manager name and site id into its configuration file. Revert does nothing.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class PreInstallEditConfigurationFileStep : IPreInstallEditConfigurationFileStep 
    {
        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            // This reads WindowsServiceManagerConfiguration.ServiceName, so
            // CreateWindowsServiceManagerConfigurationStep must run earlier or this line throws on
            // null.
            request.Service.WriteToConfigurationFileBeforeInstall(request.DatabaseSettings, request.ProductVersionResponse, request.Service.GetConfigurationFilePath(request.ServicePath), request.WindowsServiceManagerConfiguration.ServiceName, request.ProductVersionRequest.SiteId);

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Writing To Configuration File After Installation"; } }
        public string UninstallMessage { get; }
        public int Progress { get; set; }
    }
}
