/*
 * Decides the directory the service lives in. On install this is a new path for the downloaded
 * version on the chosen drive, and on uninstall it is the directory of the installed service.
 * ExtractPackagesStep, CreateArgumentsStep and the configuration file steps read this path.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Managers;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class GetServicePathStep : IGetServicePathStep 
    {
        private readonly IInstallManager _installManager;
        private readonly IServiceInformationHelper _serviceInformationHelper;

        public GetServicePathStep(IInstallManager installManager, IServiceInformationHelper serviceInformationHelper)
        {
            _installManager = installManager;
            _serviceInformationHelper = serviceInformationHelper;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            request.ServicePath = _installManager.GetPathForNewVersion(request.Service.ServiceName, request.ProductVersionResponse, request.DatabaseSettings, request.InstallationDrive);
        
            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            // During rollback of a failed install the path set by Execute is kept, so cleanup
            // targets the directory extraction used. Only a real uninstall reads the path from the
            // installed service information.
            if (request.IsUninstall)
                request.ServicePath = _serviceInformationHelper.GetServiceDirectory(request.ServiceInformation);
            return new DeploymentProcessState();
        } 
        public string InstallMessage { get { return "Retrieving Path To Extract Service"; } }
        public string UninstallMessage { get { return "Retrieving Path Of Service"; } }
        public int Progress { get; set; }
    }
}
