/*
 * After installation, has the service write the database settings and site id into its
 * configuration file. Revert does nothing and leaves the file as it is.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class PostInstallEditConfigurationFileStep : IPostInstallEditConfigurationFileStep 
    {
        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            // The file's location comes from the service itself, given the service path chosen by
            // GetServicePathStep.
            request.Service.WriteToConfigurationFileAfterInstall(request.DatabaseSettings, request.Service.GetConfigurationFilePath(request.ServicePath),request.ProductVersionRequest.SiteId);

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Updating Configuration File After Installation"; } }
        public string UninstallMessage { get; }
        public int Progress { get; set; }
    }
}
