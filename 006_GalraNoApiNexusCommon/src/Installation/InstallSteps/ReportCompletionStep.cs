/*
 * Does no work in either direction and only supplies completion messages for the progress reports
 * ProcessComponent sends before each step. Both Execute and Revert return a fresh, empty state.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class ReportCompletionStep : IReportCompletionStep 
    {
        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Service Has Completed Installation"; } }
        public string UninstallMessage { get { return "Service Has Been Completely Uninstalled"; } }
        public int Progress { get; set; }
    }
}
