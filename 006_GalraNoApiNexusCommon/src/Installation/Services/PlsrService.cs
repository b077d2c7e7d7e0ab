/*
 * Describes the PLSR client service to the installer: it gives fixed names for the executable,
 * process and products, and reads or rewrites the connection string in its JSON appsettings file.
 * Each configuration method reads the whole file into a dynamic Newtonsoft object, reads or
 * changes ConnectionStrings.Main, and writes any change back indented. Connection checks go to the
 * injected install data access, and uninstall waiting goes to the injected service information
 * helper.
 */
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    public class PlsrService : GalraNoService, IPlsrService
    {
        private readonly ICurrentEnvironment _currentEnvironment;
        private readonly IInstallDataAccess _installDataAccess;
        private readonly IServiceInformationHelper _serviceInformationHelper;

        public PlsrService(ICurrentEnvironment currentEnvironment, IInstallDataAccess installDataAccess, IServiceInformationHelper serviceInformationHelper)
        {
            _currentEnvironment = currentEnvironment;
            _installDataAccess = installDataAccess;
            _serviceInformationHelper = serviceInformationHelper;
        }
   
        public override ServiceType ServiceType => ServiceType.PLSR;

        public override string ExecutableName => "GalraNo.Api.Core.Client.PLSR.exe";
        public override string ProcessName => "GalraNo.Api.Core.Client.PLSR";
        public override string ProductName => "PLSR";
        public override string GatewayProductName => "GalraNo.Api.Core.PLSR";
        /// <summary>
        /// Before install, two values are written: the key named by ManagementApiUrlKey gets the
        /// current environment's AdminServiceUrl, and ConnectionStrings.Main gets the new
        /// connection string. The database settings supply only the connection string.
        /// </summary>
        public override void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings,
            ProductVersionResponse productResponse, string configurationFilePath, string serviceName, string siteId)
        {
            var configurationText = File.ReadAllText(configurationFilePath);
            dynamic technologyConfiguration = JsonConvert.DeserializeObject(configurationText);
            technologyConfiguration[ManagementApiUrlKey] = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            // The ConnectionStrings section is indexed before Main is set, so that section is
            // expected to exist already in the file.
            technologyConfiguration[ConnectionStringTree][DatabaseConnectionStringValue] = databaseSettings.ConnectionString;
            // The whole file is rewritten from the parsed object, so its original layout is
            // replaced by indented output.
            string json = JsonConvert.SerializeObject(technologyConfiguration, Formatting.Indented);
            File.WriteAllText(configurationFilePath, json);
        }

        /// <summary>
        /// Changes only ConnectionStrings.Main. It returns true whenever it finishes, and read,
        /// parse or write failures come out as exceptions.
        /// </summary>
        public override bool UpdateConnectionStringConfigurationFile(string connectionString, string configurationFilePath)
        {
            var configurationText = File.ReadAllText(configurationFilePath);
            dynamic technologyConfiguration = JsonConvert.DeserializeObject(configurationText);
            technologyConfiguration[ConnectionStringTree][DatabaseConnectionStringValue] = connectionString;
            string json = JsonConvert.SerializeObject(technologyConfiguration, Formatting.Indented);
            File.WriteAllText(configurationFilePath, json);
            return true;
        }

        /// <summary>
        /// Getter-only with no initializer, so this returns null.
        /// </summary>
        public override List<System.Version> IncompatibleVersions { get; }

        public override bool IsTopShelf => false;

        public override bool CheckConnection(string connectionString)
        {
            return _installDataAccess.CheckConnection(connectionString);
        }
        /// <summary>
        /// Hands the wait straight to the helper, passing on every argument unchanged.
        /// </summary>
        public override void WaitForServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string databaseName, string siteId)
        {
            _serviceInformationHelper.WaitForUpdateServicesToUninstall(galraNoServices, 
                licensedServerNameEscaped, databaseName, siteId);
        }

        /// <summary>
        /// Of these names, the JSON methods here use only the tree and value, giving the path
        /// {"ConnectionStrings":{"Main":"..."}}.
        /// </summary>
        public override string ConnectionStringTree => "ConnectionStrings";
        public override string DatabaseConnectionStringKey => "name";
        public override string ConfigurationFileName => "appsettings.json";
        public override string DatabaseConnectionStringValue => "Main";
        public override string ConnectionStringAttribute => "connectionString";

        public override string GetConnectionString(string configurationFilePath)
        {
            var configurationText = File.ReadAllText(configurationFilePath);
            dynamic technologyConfiguration = JsonConvert.DeserializeObject(configurationText);
            // ToString on the Main token yields its text, so the stored string comes back without
            // JSON quotes.
            return technologyConfiguration[ConnectionStringTree][DatabaseConnectionStringValue].ToString();
        }
    }
}
