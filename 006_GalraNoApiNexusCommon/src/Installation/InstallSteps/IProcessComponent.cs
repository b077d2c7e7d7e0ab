/*
 * Defines one reversible deployment step: Execute does the step against an InstallStepsContext
 * that all steps receive and is given a CancellationToken, and Revert undoes it with the same
 * context. Both report a DeploymentProcessState. Each step also carries a message for install and
 * for uninstall, plus a settable Progress value. The empty interfaces below let each concrete step
 * be requested by its own type while still being an IProcessComponent.
 */
using System.Threading;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public interface IProcessComponent
    {
        DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken);
        /// <summary>
        /// Revert takes no CancellationToken, so an undo cannot be cancelled through this contract.
        /// </summary>
        DeploymentProcessState Revert(InstallStepsContext request);
        string InstallMessage { get; }
        string UninstallMessage { get; }
        int Progress { get; set; }
    }

    /// <summary>
    /// These marker interfaces add no members; they only tell the step types apart.
    /// </summary>
    public interface IDatabaseCredentialsStep : IProcessComponent { }
    public interface ICreateProductVersionRequestStep : IProcessComponent { }
    public interface IRequestVersionToInstallStep : IProcessComponent { }
    public interface ICreateWindowsServiceManagerConfigurationStep : IProcessComponent { }
    public interface IGetInstalledServiceInformationStep : IProcessComponent { }
    public interface IReportServiceIsAlreadyInstalledStep : IProcessComponent { }
    public interface IGetServicePathStep : IProcessComponent { }
    public interface IExtractPackagesStep : IProcessComponent { }
    public interface ICreateArgumentsStep : IProcessComponent { }
    public interface IWaitForServicesToInstallStep : IProcessComponent { }
    public interface IPreInstallEditConfigurationFileStep : IProcessComponent { }
    public interface IServiceInstallationStep : IProcessComponent { }
    public interface IPostInstallEditConfigurationFileStep : IProcessComponent { }
    public interface IUpdateDatabaseStep : IProcessComponent { }
    public interface IExternalProcessConfigurationStep : IProcessComponent { }
    public interface IReportCompletionStep : IProcessComponent { }
}
