/*
 * Builds the command-line arguments for the service being installed or removed and stores them on
 * the shared context, where ServiceInstallationStep passes them to the install and uninstall
 * calls.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Installation.Configurations;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class CreateArgumentsStep : ICreateArgumentsStep
    {
        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            request.Arguments = request.Service.BuildArguments(request.DatabaseSettings, request.ProductVersionResponse, request.DomainAccountCredentials, request.ServicePath);

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            // On uninstall or rollback the arguments are replaced with uninstall arguments, built
            // from only the database settings and the service path.
            request.Arguments = request.Service.BuildUninstallArguments(request.DatabaseSettings,request.ServicePath);

            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Creating Arguments"; } }
        public string UninstallMessage { get; }
        public int Progress { get; set; }
    }
}
