/*
 * Makes the current service wait for the other known services to finish installing, or on revert
 * to finish uninstalling. The services are identified by the escaped server name, database and
 * site id.
 */
using System.Collections.Generic;
using System.Threading;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class WaitForServicesToInstallStep : IWaitForServicesToInstallStep
    {
        /// <summary>
        /// Each call passes a new List copy of these injected services, so changes the wait makes
        /// to its list do not alter this one.
        /// </summary>
        private readonly List<IGalraNoService> _galraNoServices;


        public WaitForServicesToInstallStep(List<IGalraNoService> galraNoServices)
        {
            _galraNoServices = galraNoServices;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            // The cancellation token is passed on here, while the uninstall wait receives none.
            request.Service.WaitForServicesToInstall(cancellationToken, new List<IGalraNoService>(_galraNoServices), request.DatabaseSettings.LicensedServerNameEscaped, request.DatabaseSettings.Database, request.ProductVersionRequest.SiteId);

            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            request.Service.WaitForServicesToUninstall(new List<IGalraNoService>(_galraNoServices), request.DatabaseSettings.LicensedServerNameEscaped, request.DatabaseSettings.Database, request.ProductVersionRequest.SiteId);

            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Waiting For Other Services To Install"; } }
        public string UninstallMessage { get { return "Waiting For Other Services To Uninstall"; } }
        public int Progress { get; set; }
    }
}
