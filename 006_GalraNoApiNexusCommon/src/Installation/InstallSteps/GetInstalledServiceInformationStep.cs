/*
 * Looks up an already installed instance of the service by service name, escaped server name,
 * database and site id, and stores the result on the context. The same lookup runs on install and
 * on revert. ReportServiceIsAlreadyInstalledStep branches on whether the result is null, and the
 * uninstall paths of GetServicePathStep and ServiceInstallationStep read the directory and name
 * from it.
 */
using System;
using System.Threading;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class GetInstalledServiceInformationStep : IGetInstalledServiceInformationStep
    {
        private readonly IServiceInformationHelper _serviceInformationHelper;
        private IProgress<ProgressReporting> _progress;

        public GetInstalledServiceInformationStep(IServiceInformationHelper serviceInformationHelper, IProgress<ProgressReporting> progress)
        {
            _serviceInformationHelper = serviceInformationHelper;
            _progress = progress;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            GetServiceInformation(request);

            return new DeploymentProcessState();
        }

        private void GetServiceInformation(InstallStepsContext request)
        {
            // DatabaseSettings and ProductVersionRequest must already be set, by
            // DatabaseCredentialsStep and CreateProductVersionRequestStep, or this line throws on
            // null.
            request.ServiceInformation = _serviceInformationHelper.GetServiceInformation(request.Service.ServiceName, request.DatabaseSettings.LicensedServerNameEscaped, request.DatabaseSettings.Database, request.ProductVersionRequest.SiteId);
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            GetServiceInformation(request);

            return new DeploymentProcessState();
        }

        private const string ProgressMessage = "Retrieving Service Information";
        public string InstallMessage { get { return ProgressMessage; } }
        public string UninstallMessage { get { return ProgressMessage; } }
        public int Progress { get; set; }
    }
}
