/*
 * Builds the Windows service manager configuration for the new install from the database settings,
 * service name, downloaded product version and site id, and stores it on the context.
 * ServiceInstallationStep reads its display and service names, and
 * PreInstallEditConfigurationFileStep reads its service name, so this step has to run before them.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Installation.Configurations;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class CreateWindowsServiceManagerConfigurationStep : ICreateWindowsServiceManagerConfigurationStep
    {
        private readonly IWindowsServiceManagerConfiguration _windowsServiceManagerConfiguration;

        public CreateWindowsServiceManagerConfigurationStep(IWindowsServiceManagerConfiguration windowsServiceManagerConfiguration)
        {
            _windowsServiceManagerConfiguration = windowsServiceManagerConfiguration;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            CreateWindowsServiceManagerConfiguration(request);

            return new DeploymentProcessState();
        }

        private void CreateWindowsServiceManagerConfiguration(InstallStepsContext request)
        {
            // The first argument joins the upper-cased escaped server name and the database with a
            // dot, so server sql01 and database Db give SQL01.Db. A null server name gives just
            // .Db, because null?.ToUpper() is null and concatenating null adds nothing.
            request.WindowsServiceManagerConfiguration = _windowsServiceManagerConfiguration
                .CreateServiceManagerConfiguration(
                request.DatabaseSettings.LicensedServerNameEscaped?.ToUpper() + "."+ request.DatabaseSettings.Database,
                request.Service.ServiceName,
                request.ProductVersionResponse.ProductVersion,
                request.ProductVersionRequest.SiteId);
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Creating Service Configuration"; } }
        public string UninstallMessage { get;  }
        public int Progress { get; set; }
    }
}
