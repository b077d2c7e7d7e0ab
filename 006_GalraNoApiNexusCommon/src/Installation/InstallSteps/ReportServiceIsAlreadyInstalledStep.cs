/*
 * Ends the process early when the service is already in the requested state, judged by whether
 * GetInstalledServiceInformationStep found an installed service. On install, a found service
 * yields AlreadyInstalled, which makes ProcessComponent return without running later steps. On
 * revert, a missing service yields AlreadyUninstalled, which ends the revert loop.
 */
using System;
using System.Threading;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class ReportServiceIsAlreadyInstalledStep : IReportServiceIsAlreadyInstalledStep 
    {
        private readonly IProgress<ProgressReporting> _progress;

        public ReportServiceIsAlreadyInstalledStep(IProgress<ProgressReporting> progress)
        {
            _progress = progress;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            if (request.ServiceInformation != null)
            {
                // Reports 100 percent itself, because ProcessComponent sends no further progress
                // once this status comes back.
                _progress.Report(new ProgressReporting(100, "Service Is Already Installed. Please Wait For Installer To Reload.",request.Service.ServiceType));

                return new DeploymentProcessState
                {
                    Status = OperationStatus.AlreadyInstalled
                };
            }

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            if (request.ServiceInformation == null)
            {
                _progress.Report(new ProgressReporting(100, "Service Is Already Uninstalled. Please Wait For Installer To Reload.", request.Service.ServiceType));

                return new DeploymentProcessState
                {
                    Status = OperationStatus.AlreadyUninstalled
                };
            }

            return new DeploymentProcessState();
        }

        /// <summary>
        /// Both messages are null, so ProcessComponent's own report for this step carries no text.
        /// </summary>
        public string InstallMessage { get; }
        public string UninstallMessage { get; }
        public int Progress { get; set; }
    }
}
