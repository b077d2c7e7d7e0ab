/*
 * Describes how the Edge API host service is installed and uninstalled, supplying names, paths and
 * steps to the shared GalraNoService install flow. Before install, the service's XML config file
 * is filled with the connection string, a free port, routing and identity settings, and
 * environment URLs. After install, an installed-date option and a JSON install-configuration
 * record are written to the database. On uninstall, those options are removed or pruned and
 * matching helper processes are stopped. BuildArguments supplies extra service-account arguments
 * for the installer executable when a domain user is chosen.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Transactions;
using System.Xml;
using Microsoft.Extensions.Logging;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Validation;
using IConfigurationFileProvider = GalraNo.Api.Nexus.Common.Providers.FileSystem.IConfigurationFileProvider;
using ILogger = GalraNo.Api.Common.Logger.ILogger;

namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    /// <summary>
    /// Answers the base class's abstract members for the Edge API product; all state is the
    /// injected collaborators, so the class holds nothing between calls.
    /// </summary>
    public class ApiEdgeService : GalraNoService, IApiEdgeService
    {

        /// <summary>
        /// Collaborators injected through the constructor and held unchanged for the service's
        /// lifetime; none are checked for null here.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IConfigurationFileProvider _configurationFileProvider;
        private readonly IPortFinderHelper _portFinderHelper;
        private readonly IConfigurationUtilsDataAccess _configurationUtilsDataAccess;
        private readonly IInstallDataAccess _installDataAccess;
        private readonly IInstallConfigurationHelper _installConfigurationHelper;
        private readonly ISecureStringEncryptionProvider _secureStringEncryptionProvider;
        private readonly ICurrentEnvironment _currentEnvironment;

        public ApiEdgeService(ILogger logger,
            IConfigurationFileProvider configurationFileProvider,
            IPortFinderHelper portFinderHelper,
            IConfigurationUtilsDataAccess configurationUtilsDataAccess,
            IInstallDataAccess installDataAccess,
            IInstallConfigurationHelper installConfigurationHelper,
            ISecureStringEncryptionProvider secureStringEncryptionProvider,
            ICurrentEnvironment currentEnvironment)
        {
            _logger = logger;
            _configurationFileProvider = configurationFileProvider;
            _portFinderHelper = portFinderHelper;
            _configurationUtilsDataAccess = configurationUtilsDataAccess;
            _installDataAccess = installDataAccess;
            _installConfigurationHelper = installConfigurationHelper;
            _secureStringEncryptionProvider = secureStringEncryptionProvider;
            _currentEnvironment = currentEnvironment;
        }
        #region Base Properties
        /// <summary>
        /// Marks this installer as the API service type for the shared install flow.
        /// </summary>
        public override ServiceType ServiceType => ServiceType.Api;

        /// <summary>
        /// Display name of the product.
        /// </summary>
        public override string ProductName => "Enterprise API";

        /// <summary>
        /// The product name of the api gateway.
        /// </summary>
        public override string GatewayProductName => "GalraNo.Api.Edge";

        /// <summary>
        /// Determine if this is a TopShelf service install.
        /// </summary>
        public override bool IsTopShelf => true;

        /// <summary>
        /// The name of the configuration file.
        /// </summary>
        public override string ConfigurationFileName => "GalraNo.Api.Edge.Host.Service.exe.config";

        /// <summary>
        /// The service executable name.
        /// </summary>
        public override string ExecutableName => "GalraNo.Api.Edge.Host.Service.exe";

        /// <summary>
        /// The Process name of the executable.
        /// </summary>
        public override string ProcessName => "GalraNo.Api.Edge.Host.Service";

        /// <summary>
        /// The connection string configuration file key name.
        /// </summary>
        public override string DatabaseConnectionStringKey => "name";

        /// <summary>
        /// The connection string configuration file value.
        /// </summary>
        public override string DatabaseConnectionStringValue => "Main";

        /// <summary>
        /// The connection string attribute name.
        /// </summary>
        public override string ConnectionStringAttribute => "connectionString";

        /// <summary>
        /// Reads the configured port from the file located by GetConfigurationFilePath; a null
        /// result is passed straight through.
        /// </summary>
        public override int? GetPortNumber(string servicePath)
        {
            return _configurationFileProvider.GetPortNumber(GetConfigurationFilePath(servicePath));
        }

        /// <summary>
        /// Passes the connection test to the install data access layer and returns its answer
        /// unchanged.
        /// </summary>
        public override bool CheckConnection(string connectionString)
        {
            return _installDataAccess.CheckConnection(connectionString);
        }

        /// <summary>
        /// String of the connection string tree,
        /// ie "connectionStrings" or "appSettings"
        /// </summary>
        public override string ConnectionStringTree => "connectionStrings";

        /// <summary>
        /// Builds a string of arguments for the install executable if there are any.
        /// </summary>
        public override string BuildArguments(DatabaseConnectionComponents databaseSettings, ProductVersionResponse productResponse, IDomainAccountCredentials domainAccountCredentials, string servicePath)
        {
            // Starts empty, so any account type other than a domain user, or null credentials,
            // yields no installer arguments.
            var arguments = string.Empty;

            if (domainAccountCredentials != null && domainAccountCredentials.ServiceAccountType == (int)ServiceAccountType.DomainUser)
            {
                // A blank or whitespace domain falls back to ".", so domain "" with name "svc"
                // gives the account ".\svc".
                var serviceAccountDomain =
                    (string.IsNullOrWhiteSpace(domainAccountCredentials.ServiceAccountDomain)
                        ? "."
                        : domainAccountCredentials.ServiceAccountDomain);
                var serviceAccount = serviceAccountDomain + "\\" + domainAccountCredentials.ServiceAccountName;
                // The password is held as a secure string and is only converted to plain text
                // here, where it is placed into the argument string.
                var serviceAccountPassword =
                    _secureStringEncryptionProvider.ConvertToUnsecureString(domainAccountCredentials
                        .ServiceAccountPassword);

                // For account "CORP\svc" this yields: -username "CORP\svc" -password "<plain
                // password>", with both values quoted.
                arguments = $"-username \"{serviceAccount}\" -password \"{serviceAccountPassword}\"";
            }

            return arguments;
        }

        /// <summary>
        /// Reads the PathPrefix app setting from the config file under servicePath, which is the
        /// value WriteToConfigurationFileBeforeInstall stores.
        /// </summary>
        public string GetContextRoot(string servicePath)
        {
            Check.Argument.IsNotNullOrWhiteSpace(servicePath, nameof(servicePath));

            var xmlDocument = SetUpXmlDocument(Path.Combine(servicePath, ConfigurationFileName));
            // Without an appSettings section the result is null, unlike the empty string returned
            // when only the key is absent.
            if (xmlDocument.SelectSingleNode("configuration/appSettings") == null)
            {
                return null;
            }

            // A missing PathPrefix entry, or one with no value attribute, yields an empty string,
            // because GetAttribute returns empty for a missing attribute.
            return
                (xmlDocument.SelectSingleNode("/configuration/appSettings/add[@key='PathPrefix']") as XmlElement)?
                    .GetAttribute("value") ?? string.Empty;
        }

        /// <summary>
        /// Update the service configuration file.
        /// </summary>
        public override void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings, 
            ProductVersionResponse productResponse, 
            string configurationFilePath, 
            string serviceName,
            string siteId)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));
            Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));
            Check.Argument.IsNotNull(productResponse, nameof(productResponse));
            Check.Argument.IsNotNull(databaseSettings, nameof(databaseSettings));
            Check.Argument.IsNotNullOrWhiteSpace(siteId, nameof(siteId));

            // The document is loaded once, and every update below is applied to that same
            // instance, along with the file path.
            var xmlDocument = _configurationFileProvider.SetUpXmlDocument(configurationFilePath);
            // The free port is chosen at install time and stored below as ApiListenPort.
            var avaliablePortNumber = _portFinderHelper.GetAvailablePort(889).ToString();
            // Checked before any writes, because it decides whether the DisableSqlNotifications
            // setting is added.
            var serviceBrokerIsEnabled = _configurationUtilsDataAccess.CheckIfServiceBrokerIsEnabled(databaseSettings);

            IEnvironment environment = _currentEnvironment.GetCurrentEnvironment();

            _logger.Debug($"Calling IConfigurationFileManager.UpdateConnectionStringConfigurationFile(xmlDocument, {"Main"}, connectionString, {configurationFilePath}))");
            // The connection string is written under the name "Main", which matches
            // DatabaseConnectionStringValue.
            _configurationFileProvider.UpdateConnectionStringConfigurationFile(xmlDocument, "Main", configurationFilePath, databaseSettings.ConnectionString);

            // When the service broker is enabled, no DisableSqlNotifications value is written, so
            // any existing value in the file is left as it is.
            if (!serviceBrokerIsEnabled)
            {
                _logger.Debug($"Calling IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, DisableSqlNotifications, true, {configurationFilePath}");
                _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "DisableSqlNotifications", "true", configurationFilePath);
            }

            _logger.Debug($"Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, PathPrefix, {databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}.{ServiceName}/{productResponse.ProductVersion})");
            // Uses the inherited ServiceName property rather than the serviceName parameter; with
            // server "SRV", database "Db", service "Edge" and version "1.2" the value is
            // "SRV.Db/Edge/1.2".
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "PathPrefix", $"{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}/{ServiceName}/{productResponse.ProductVersion}", configurationFilePath);
            _logger.Debug($"IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, SiteId, {siteId}, configurationFilePath)");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "SiteId", siteId, configurationFilePath);

            _logger.Debug($"Calling IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, InstanceName, {databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}, configurationFilePath)");
            // Same server and database pair as the start of PathPrefix, for example "SRV.Db".
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "InstanceName", $"{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}", configurationFilePath);

            _logger.Debug($"Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, ServiceName, {serviceName}, {configurationFilePath})");
            // The same serviceName is stored both here and as HostDescription.
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "ServiceName", serviceName ?? "", configurationFilePath);

            _logger.Debug($"Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, ApiListenPort, {avaliablePortNumber}, {configurationFilePath})");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "ApiListenPort", avaliablePortNumber, configurationFilePath);

            _logger.Debug($"Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, HostDescription, {serviceName}, {configurationFilePath})");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "HostDescription", serviceName?? "", configurationFilePath);


            _logger.Debug($"Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, FhirServerAddress, {environment.FhirServerAddress.TrimEnd('/')}, {configurationFilePath})");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "FhirServerAddress", environment.FhirServerAddress.TrimEnd('/') ?? "", configurationFilePath);
            
            _logger.Debug($"Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, MgmtApiBaseUrl, {environment.AdminServiceUrl.TrimEnd('/')}, {configurationFilePath})");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "MgmtApiBaseUrl", environment.AdminServiceUrl.TrimEnd('/') ?? "", configurationFilePath);

            _logger.Debug($"Calling IConfigurationFileManager.UpdateAppSettingConfigurationFile(xmlDocument, EnterpriseApiBaseUrl, {environment.EnterpriseApiBaseUrl.TrimEnd('/')}, {configurationFilePath})");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmlDocument, "EnterpriseApiBaseUrl", environment.EnterpriseApiBaseUrl.TrimEnd('/') ?? "", configurationFilePath);
        }

        public override void UpdateDatabaseOnInstall(InstallStepsContext installStepsContext)
        {
            _logger.Debug(
                $"Calling IDatabaseManager.UpdateDatabase(API, EDGE, INSTALLED DATE,{DateTime.Now:M/d/yyyy HH:mm:ss})");

            // Only the installed-date write is inside the transaction, and it commits only once
            // Complete runs; the install-configuration writes below run outside it.
            using (var scope = new TransactionScope())
            {        
                // Stored with month and day lacking leading zeros and a 24-hour time, taken from
                // local time rather than UTC.
                _installDataAccess.AddOrUpdateDatabaseConfigurationOption("API", "EDGE", "INSTALLED DATE", DateTime.Now.ToString("M/d/yyyy HH:mm:ss"));

                scope.Complete();
            }

            // The existing JSON decides the path: if it is absent a new document is built, and if
            // present the current one is updated with this request, response and database
            // settings.
            var installConfiguration = _installDataAccess.GetConfigurationOption("API", "Nexus", "InstallConfiguration")?.OptionValue;
            if (installConfiguration == null)
            {
                installConfiguration =
                    _installConfigurationHelper.CreateInstallConfigurationJson(
                        installStepsContext.ProductVersionRequest, installStepsContext.ProductVersionResponse,
                        installStepsContext.DatabaseSettings).ToString();
            }
            else
            {
                installConfiguration =
                    _installConfigurationHelper.UpdateInstallConfigurationJson(installConfiguration,
                        installStepsContext.ProductVersionRequest, installStepsContext.ProductVersionResponse,
                        installStepsContext.DatabaseSettings);
            }
            // Written back whichever branch ran, so the option exists after every successful
            // install.
            _installDataAccess.AddOrUpdateDatabaseConfigurationOption("API", "Nexus", "InstallConfiguration",
                installConfiguration);
        }

        public override void UpdateDatabaseOnUninstall(InstallStepsContext installStepsContext)
        {
            _logger.Debug("Calling IInstallServicesManager.RemoveDatabaseConfiguration()");

            // Removes the installed-date option from install together with two URL options that
            // this class never writes.
            _installDataAccess.RemoveConfigurationOption("API", "EDGE", "INSTALLED DATE");
            _installDataAccess.RemoveConfigurationOption("API", "NexusGateway", "BaseURL");
            _installDataAccess.RemoveConfigurationOption("API", "NexusPLSR", "URL");

            // If no install configuration is stored, nothing is written back; otherwise the API
            // node is stripped and the remaining JSON is saved.
            var installConfiguration = _installDataAccess.GetConfigurationOption("API", "Nexus", "InstallConfiguration")?.OptionValue;
            if (installConfiguration != null)
            {
                installConfiguration =
                    _installConfigurationHelper.RemoveApiNodeFromInstallConfigurationJson(installConfiguration);
                _installDataAccess.AddOrUpdateDatabaseConfigurationOption("API", "Nexus", "InstallConfiguration",
                    installConfiguration);
            }
        }

        public override void ConfigureExternalProcessAfterUninstall()
        {
            // Process names to stop after uninstall; each is matched exactly by
            // GetProcessesByName.
            List<String> externalServices = new List<string>
            {
                "GalraNo.Api.Edge.Engines.IHighEditEngine",
                "GalraNo.Api.Edge.Engines.Persons.IDocumentExternalEngine"
            };

            foreach (var serviceToKill in externalServices)
            {
                // Every running process with the name is targeted; if none are running, the name
                // is skipped.
                foreach (var processByName in Process.GetProcessesByName(serviceToKill))
                {
                    // A failed kill is logged and the loop goes on, so one stubborn process does
                    // not stop the others or fail the uninstall.
                    try
                    {
                        processByName.Kill();
                    }
                    catch (Exception exception)
                    {
                        _logger.Error($"Failed to kill process:{processByName}. Exception: {exception.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same file name as ConfigurationFileName; GetPortNumber relies on this path.
        /// </summary>
        public override string GetConfigurationFilePath(string servicePath)
        {
            return Path.Combine(servicePath, "GalraNo.Api.Edge.Host.Service.exe.config");
        }
        #endregion

    }
}
