/*
 * Extracts the downloaded packages into the service path on install and deletes that directory on
 * revert. Install blocks on the install manager's asynchronous extraction. Revert logs any cleanup
 * error instead of letting it stop the rollback.
 */
using System;
using System.Threading;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Installation.Managers;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class ExtractPackagesStep : IExtractPackagesStep
    {
        private ILogger _logger;
        private readonly IProgress<ProgressReporting> _progress;
        private readonly IInstallManager _installManager;
        private readonly IUninstallManager _uninstallManager;

        public ExtractPackagesStep(ILogger logger, IProgress<ProgressReporting> progress, IInstallManager installManager, IUninstallManager uninstallManager)
        {
            _logger = logger;
            _progress = progress;
            _installManager = installManager;
            _uninstallManager = uninstallManager;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            // Wait blocks until extraction ends, and any failure arrives wrapped in an
            // AggregateException, which ProcessComponent flattens before logging. Progress is the
            // percentage ProcessComponent assigned just before calling Execute.
            _installManager.ExtractPackagesAndCreateDirectory(request.ProductVersionResponse, request.ServicePath,request.Service.ServiceType, cancellationToken,Progress).Wait();

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            // Catching the exception here lets ProcessComponent go on reverting the earlier steps
            // instead of jumping to its rollback error handler.
            try
            {
                _uninstallManager.CleanUpDirectory(request.ServicePath);
            }
            catch (Exception exception)
            {
                _logger.Error("Error: " + exception.Message);
            }

            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Extracting Package"; } }
        public string UninstallMessage { get { return "Cleaning Up Directory"; } }
        public int Progress { get; set; }
    }
}
