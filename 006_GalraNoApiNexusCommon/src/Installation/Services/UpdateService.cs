/*
 * Describes the update-services host as an installable service: fixed names for its executable,
 * config file and gateway product, plus how it prepares its config and waits on sibling services.
 * Before install it fills the host config with the connection string and app settings drawn from
 * the database settings, the current environment and a free port. The two wait methods coordinate
 * with UpdateServicesMonitor by exact runtime type. On uninstall the host waits for the monitor to
 * vanish; on install it waits for each remaining sibling to appear. Both waits poll
 * IServiceInformationHelper until the lookup result changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Validation;

namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    public class UpdateService : GalraNoService, IUpdateService
    {
        private readonly ILogger _logger;
        private readonly IConfigurationFileProvider _configurationFileProvider;
        private readonly IPortFinderHelper _portFinderHelper;
        private readonly IInstallDataAccess _installDataAccess;
        private readonly ICurrentEnvironment _currentEnvironment;
        private readonly IServiceInformationHelper _serviceInformationHelper;

        public UpdateService(ILogger logger,
            IConfigurationFileProvider configurationFileProvider,
            IPortFinderHelper portFinderHelper,
            IInstallDataAccess installDataAccess,
            ICurrentEnvironment currentEnvironment,
            IServiceInformationHelper serviceInformationHelper)
        {
            _logger = logger;
            _configurationFileProvider = configurationFileProvider;
            _portFinderHelper = portFinderHelper;
            _installDataAccess = installDataAccess;
            _currentEnvironment = currentEnvironment;
            _serviceInformationHelper = serviceInformationHelper;
        }

        #region Properties

        public override string ConnectionStringAttribute => "connectionString";

        public override string ConnectionStringTree => "connectionStrings";

        public override bool IsTopShelf => true;

        public override string DatabaseConnectionStringKey => "name";

        public override string DatabaseConnectionStringValue => "Main";

        public override string ExecutableName => "GalraNo.Api.Nexus.UpdateServices.Host.Service.exe";

        public override string GatewayProductName => "GalraNo.Api.Nexus.UpdateServices";

        public override string ConfigurationFileName => "GalraNo.Api.Nexus.UpdateServices.Host.Service.exe.config";

        public override string ProcessName { get; }

        public override ServiceType ServiceType => ServiceType.UpdateServices;

        public override string ProductName => "Update Services";

        #endregion

        /// <summary>
        /// Loads the config once, then applies every update to the same XmlDocument while passing
        /// the file path along. The settings written are the Main connection string, SiteId,
        /// ApiVersionUrl, InstanceName, ApiListenPort, MgmtApiUrl and Environment.
        /// </summary>
        public override void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings, ProductVersionResponse productResponse, string configurationFilePath, string serviceName, string siteId)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));
            Check.Argument.IsNotNullOrWhiteSpace(siteId, nameof(siteId));

            XmlDocument xmldoc = _configurationFileProvider.SetUpXmlDocument(configurationFilePath);

            // The port is picked once per install and written below as ApiListenPort; 5555 is the
            // value handed to the port finder.
            string availablePort = _portFinderHelper.GetAvailablePort(5555).ToString();

            IEnvironment currentEnvironment = _currentEnvironment.GetCurrentEnvironment();

            _logger.Debug("Calling IConfigurationFileManager.UpdateConnectionStringConfigurationFile(xmlDocument, Main, connectionString, " + configurationFilePath + ") ");
            // Argument order differs here: the file path comes before the connection string,
            // whereas the app-setting calls put the value before the path.
            _configurationFileProvider.UpdateConnectionStringConfigurationFile(xmldoc, "Main", configurationFilePath, databaseSettings.ConnectionString);

            _logger.Debug("IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, SiteId, " + siteId + ", configurationFilePath)");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "SiteId", siteId, configurationFilePath);

            _logger.Debug("Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, ApiVersionUrl, " + currentEnvironment.ReleaseTypeUrl + ", " +
                         configurationFilePath + ") ");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "ApiVersionUrl", currentEnvironment.ReleaseTypeUrl,
                configurationFilePath);

            _logger.Debug("Calling IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, InstanceName, "
                            + databaseSettings.LicensedServerNameEscaped + "." + databaseSettings.Database + ", configurationFilePath)");
            // InstanceName is server.database, so SRV01 and Clinic give SRV01.Clinic. This is the
            // same pair that names the install folder.
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "InstanceName", databaseSettings.LicensedServerNameEscaped + "." +
                                                                      databaseSettings.Database, configurationFilePath);

            _logger.Debug("Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, ApiListenPort, " + availablePort + ", " + configurationFilePath + ") ");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "ApiListenPort", availablePort, configurationFilePath);


            _logger.Debug("Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, MgmtApiUrl, " + currentEnvironment.AdminServiceUrl + ", " +
                          configurationFilePath + ") ");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "MgmtApiUrl", currentEnvironment.AdminServiceUrl,
                configurationFilePath);

            _logger.Debug("Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, Environment, " + currentEnvironment.Environment + ", " +
                         configurationFilePath + ") ");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "Environment", currentEnvironment.Environment,
                configurationFilePath);
        }

        /// <summary>
        /// Reads the port back from this service's config file under servicePath and returns the
        /// provider's nullable result unchanged.
        /// </summary>
        public override int? GetPortNumber(string servicePath)
        {
            return _configurationFileProvider.GetPortNumber(GetConfigurationFilePath(servicePath));
        }

        public override bool CheckConnection(string connectionString)
        {
            return _installDataAccess.CheckConnection(connectionString);
        }

        /// <summary>
        /// Finds the monitor by exact type, so subclasses do not match, then polls until its
        /// service information lookup returns null. There is no timeout or cancellation, so the
        /// call returns only once the monitor is gone. SingleOrDefault throws if the list holds
        /// more than one monitor.
        /// </summary>
        public override void WaitForServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string databaseName, string siteId)
        {
            IGalraNoService updateServicesMonitor = galraNoServices.SingleOrDefault(x => typeof(UpdateServicesMonitor) == x.GetType());
            if (updateServicesMonitor != null)
            {
                ServiceInfo serviceInfo = _serviceInformationHelper.GetServiceInformation(updateServicesMonitor.GatewayProductName, licensedServerNameEscaped, databaseName, siteId);
                while (serviceInfo != null)
                {
                    serviceInfo = _serviceInformationHelper.GetServiceInformation(updateServicesMonitor.GatewayProductName, licensedServerNameEscaped, databaseName, siteId);
                }
            }
        }

        /// <summary>
        /// Edits the caller's list in place. Entries sharing this service's GatewayProductName and
        /// any UpdateServicesMonitor are removed, so the caller sees the shorter list afterwards.
        /// Each remaining service is then polled in list order until its information appears.
        /// </summary>
        public override void WaitForServicesToInstall(CancellationToken cancellationToken, List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string databaseName, string siteId)
        {
            //remove all inner services AND UpdateServices to avoid while loop that never ends;
            foreach (IGalraNoService skippedService in galraNoServices.Where(x => x.GatewayProductName == GatewayProductName || x.GetType() == typeof(UpdateServicesMonitor)).ToList())
            {
                // The matches are copied with ToList first, because removing items from a List
                // while enumerating it directly would throw.
                galraNoServices.Remove(skippedService);
            }

            //Remove Update Services Monitor, no need to wait for its install.
            IGalraNoService updateServicesMonitor = galraNoServices.SingleOrDefault(x => x.GetType() == typeof(UpdateServicesMonitor));
            if (updateServicesMonitor != null)
            {
                galraNoServices.Remove(updateServicesMonitor);
            }

            //Loop through remaining services and wait until it is installed.
            foreach (IGalraNoService service in galraNoServices)
            {
                ServiceInfo serviceInfo;

                // Cancellation is checked after each lookup, so a cancelled token raises
                // OperationCanceledException even when a service never appears.
                do
                {
                    serviceInfo = _serviceInformationHelper.GetServiceInformation(service.GatewayProductName, licensedServerNameEscaped, databaseName, siteId);

                    cancellationToken.ThrowIfCancellationRequested();
                } while (serviceInfo == null);
            }
        }
    }
}
