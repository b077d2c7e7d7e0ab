/*
 * Builds the two fixed step sequences for installing and uninstalling a service, using step
 * objects passed to the constructor. A step needed by both flows is the same object in both lists.
 * The install list holds 15 steps and the uninstall list 12. The uninstall list leaves out the
 * version-to-install request, the service manager configuration and both configuration file edits,
 * and it adds the external process configuration step.
 */
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.Installation
{
	public class InstallStepsOrder : IInstallStepsOrder
	{
		public List<IProcessComponent> OrderedInstallList { get; set; }
		public List<IProcessComponent> OrderedUninstallList { get; set; }

		public InstallStepsOrder(
			IWaitForServicesToInstallStep waitForServicesToInstallStep,
			IDatabaseCredentialsStep databaseCredentialsStep,
			ICreateWindowsServiceManagerConfigurationStep createWindowsServiceManagerConfigurationStep,
			IGetInstalledServiceInformationStep getInstalledServiceInformationStep,
			IReportCompletionStep reportCompletionStep,
			IExtractPackagesStep extractPackagesStep,
			IReportServiceIsAlreadyInstalledStep reportServiceIsAlreadyInstalledStep,
			ICreateProductVersionRequestStep createProductVersionRequestStep,
			IRequestVersionToInstallStep requestVersionToInstallStep,
			IGetServicePathStep getServicePathStep,
			ICreateArgumentsStep createArgumentsStep,
			IPreInstallEditConfigurationFileStep preInstallEditConfigurationFileStep,
			IServiceInstallationStep serviceInstallationStep,
			IPostInstallEditConfigurationFileStep postInstallEditConfigurationFileStep,
			IUpdateDatabaseStep updateDatabaseStep,
			IExternalProcessConfigurationStep externalProcessConfigurationStep)
		{
			// Position in the list is the sequence: credentials and the version request come
			// first, package extraction precedes argument creation, and completion reporting is
			// last.
			OrderedInstallList = new List<IProcessComponent>
			{
				databaseCredentialsStep,
				createProductVersionRequestStep,
				requestVersionToInstallStep,
				createWindowsServiceManagerConfigurationStep,
				getInstalledServiceInformationStep,
				reportServiceIsAlreadyInstalledStep,
				getServicePathStep,
				extractPackagesStep,
				createArgumentsStep,
				waitForServicesToInstallStep,
				preInstallEditConfigurationFileStep,
				serviceInstallationStep,
				postInstallEditConfigurationFileStep,
				updateDatabaseStep,
				reportCompletionStep
			};

			// Unlike the install order, package extraction comes here after the database update,
			// just before completion is reported.
			OrderedUninstallList = new List<IProcessComponent>
			{
				databaseCredentialsStep,
				createProductVersionRequestStep,
				getInstalledServiceInformationStep,
				reportServiceIsAlreadyInstalledStep,
				getServicePathStep,
				createArgumentsStep,
				waitForServicesToInstallStep,
				serviceInstallationStep,
				externalProcessConfigurationStep,
				updateDatabaseStep,
				extractPackagesStep,
				reportCompletionStep
			};
		}
	}
}
