/*
 * Registers the extracted service with the system through the install manager on install, and
 * removes it through the uninstall manager on revert. Names come from the service manager
 * configuration, the path from GetServicePathStep and the arguments from CreateArgumentsStep.
 */
using System;
using System.Threading;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Installation.Managers;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class ServiceInstallationStep : IServiceInstallationStep 
    {
        private ILogger _logger;
        private readonly IProgress<ProgressReporting> _progress;
        private readonly IInstallManager _installManager;
        private readonly IUninstallManager _uninstallManager;

        public ServiceInstallationStep(ILogger logger, IProgress<ProgressReporting> progress, IInstallManager installManager, IUninstallManager uninstallManager)
        {
            _logger = logger;
            _progress = progress;
            _installManager = installManager;
            _uninstallManager = uninstallManager;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            // Progress is the percentage ProcessComponent set just before calling Execute.
            _installManager.InstallService(request.WindowsServiceManagerConfiguration.DisplayName, request.WindowsServiceManagerConfiguration.ServiceName, request.ServicePath,
                    request.Service.ServiceType, request.Service.ExecutableName, cancellationToken, Progress, request.Service.IsTopShelf, request.Arguments);

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            // On uninstall the name comes from the installed service information. On rollback of a
            // failed install it comes from the service manager configuration, so that
            // configuration must already exist.
            _uninstallManager.UninstallService(request, request.Service.IsTopShelf, request.IsUninstall ? request.ServiceInformation.Name : request.WindowsServiceManagerConfiguration.ServiceName, request.Arguments);

            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Installing Service"; } }
        public string UninstallMessage { get { return "Uninstalling Service"; } }
        public int Progress { get; set; }
    }
}
