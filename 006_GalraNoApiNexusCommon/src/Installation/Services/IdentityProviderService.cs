/*
 * A service for the identity manager, which keeps its settings in appsettings.json, so it replaces
 * the base XML read and update with Newtonsoft dynamic JSON access at ConnectionStrings.Main.
 * Before install it writes the management API URL from the current environment and the database
 * connection string into that file. Connection checks go to the injected data access object, and
 * waiting for uninstall goes to the service information helper. Every JSON method reads the whole
 * file and rewrites it in indented form.
 */
using Newtonsoft.Json;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.Utils;
using System.Collections.Generic;
using System.IO;

namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    public class IdentityProviderService : GalraNoService, IIdentityProviderService
    {
        private readonly IServiceInformationHelper _serviceInformationHelper;
        private readonly IInstallDataAccess _installDataAccess;
        private readonly ICurrentEnvironment _currentEnvironment;

        public IdentityProviderService(IInstallDataAccess installDataAccess, ICurrentEnvironment currentEnvironment,
            IServiceInformationHelper serviceInformationHelper, IConfigurationManagerProvider configurationManagerProvider)
        {
            _installDataAccess = installDataAccess;
            _currentEnvironment = currentEnvironment;
            _serviceInformationHelper = serviceInformationHelper;
        }

        public override string ConnectionStringTree => "ConnectionStrings";
        public override string DatabaseConnectionStringKey { get; }
        public override string DatabaseConnectionStringValue => "Main";
        public override string ConnectionStringAttribute { get; }
        public override string ConfigurationFileName => "appsettings.json";
        public override string ExecutableName => "GalraNo.Api.Core.Client.IdentityManager.exe";
        public override string GatewayProductName => "GalraNo.Api.Core.IdentityManager";
        public override string ProductName => "Identity Manager";
        public override string ProcessName => "GalraNo.Api.Core.Client.IdentityManager";
        /// <summary>
        /// Reads ConnectionStrings.Main from the JSON file. For example,
        /// {"ConnectionStrings":{"Main":"Server=x"}} returns "Server=x". Unlike the base method,
        /// there are no argument checks and no XML parsing.
        /// </summary>
        public override string GetConnectionString(string configurationFilePath)
        {
            dynamic json = JsonConvert.DeserializeObject(File.ReadAllText(configurationFilePath));
            return json[ConnectionStringTree][DatabaseConnectionStringValue].ToString();
        }

        public override ServiceType ServiceType => ServiceType.IdentityProvider;

        public override bool IsTopShelf => false;

        public override void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings, Models.ProductVersionResponse productResponse,
            string configurationFilePath, string serviceName, string siteId)
        {
            dynamic json = JsonConvert.DeserializeObject(File.ReadAllText(configurationFilePath));
            // Sets a top-level property named by ManagementApiUrlKey, "MgmtApiUrl" unless
            // overridden, to the environment's AdminServiceUrl.
            json[ManagementApiUrlKey] = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            // Assigning through the nested indexer needs a ConnectionStrings object to be present
            // in the file already.
            json[ConnectionStringTree][DatabaseConnectionStringValue] = databaseSettings.ConnectionString;

            // The file is overwritten with the reserialized object, so its original layout is
            // replaced by indented formatting.
            string output = JsonConvert.SerializeObject(json, Formatting.Indented);
            File.WriteAllText(configurationFilePath, output);
        }

        /// <summary>
        /// Skips the base null and whitespace checks and returns true once the write finishes; file
        /// or JSON errors surface as exceptions instead of a false result.
        /// </summary>
        public override bool UpdateConnectionStringConfigurationFile(string connectionString, string configurationFilePath)
        {
            dynamic json = JsonConvert.DeserializeObject(File.ReadAllText(configurationFilePath));
            json[ConnectionStringTree][DatabaseConnectionStringValue] = connectionString;

            string output = JsonConvert.SerializeObject(json, Formatting.Indented);
            File.WriteAllText(configurationFilePath, output);

            return true;
        }

        public override bool CheckConnection(string connectionString)
        {
            return _installDataAccess.CheckConnection(connectionString);
        }

        /// <summary>
        /// Only uninstall waiting is overridden; WaitForServicesToInstall keeps the base no-op.
        /// </summary>
        public override void WaitForServicesToUninstall(List<IGalraNoService> galraNoServices,
            string licensedServerNameEscaped, string databaseName, string siteId)
        {
            _serviceInformationHelper.WaitForUpdateServicesToUninstall(galraNoServices, licensedServerNameEscaped,
                databaseName, siteId);
        }
    }
}
