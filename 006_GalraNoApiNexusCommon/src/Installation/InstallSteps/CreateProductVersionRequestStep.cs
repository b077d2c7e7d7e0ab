/*
 * Fills the context's product version request with the installed product version and the site id,
 * both read through the data access layer. Later steps read this request:
 * RequestVersionToInstallStep sends it, and several other steps take SiteId from it.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class CreateProductVersionRequestStep : ICreateProductVersionRequestStep
    {
        private readonly IInstallDataAccess _installDataAccess;

        public CreateProductVersionRequestStep(IInstallDataAccess installDataAccess)
        {
            _installDataAccess = installDataAccess;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            request.ProductVersionRequest = new ProductVersionRequest
            {
                GalraNoVersion = _installDataAccess.GetGalraNoVersion(),
                SiteId = _installDataAccess.GetSiteId()
            };

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            // Revert builds the same request as Execute because uninstall and rollback steps also
            // read SiteId from it, for example GetInstalledServiceInformationStep and
            // WaitForServicesToInstallStep.
            request.ProductVersionRequest = new ProductVersionRequest
            {
                GalraNoVersion = _installDataAccess.GetGalraNoVersion(),
                SiteId = _installDataAccess.GetSiteId()
            };

            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Creating Download Request"; } }
        public string UninstallMessage { get;  }
        public int Progress { get; set; }
    }
}
