/*
 * Describes the relay client to the installer framework: fixed names for its executable, process,
 * product and JSON configuration file, plus methods that read and rewrite that file. Each file
 * method loads the whole JSON text into a Newtonsoft dynamic object and reads or changes values by
 * key. Writes then serialize the whole object back, indented, over the file. Before install, the
 * current environment supplies the management and relay host URLs. Database checks and waiting for
 * uninstalls are handed to the injected helpers.
 */
namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Newtonsoft.Json;

    using GalraNo.Api.Nexus.Common.DataAccess;
    using GalraNo.Api.Nexus.Common.Enums;
    using GalraNo.Api.Nexus.Common.Environments;
    using GalraNo.Api.Nexus.Common.Helpers;
    using GalraNo.Api.Nexus.Common.Models;
    using GalraNo.Api.Nexus.Common.Utils;

    public class RelayClientService : GalraNoService, IRelayClientService
    {
        private readonly IServiceInformationHelper _serviceInformationHelper;
        private readonly IInstallDataAccess _installDataAccess;
        private readonly ICurrentEnvironment _currentEnvironment;

        public RelayClientService(IServiceInformationHelper serviceInformationHelper, IInstallDataAccess installDataAccess, ICurrentEnvironment currentEnvironment)
        {
            _serviceInformationHelper = serviceInformationHelper;
            _installDataAccess = installDataAccess;
            _currentEnvironment = currentEnvironment;
        }

        /// <summary>
        /// Together with DatabaseConnectionStringValue this forms the JSON path ConnectionStrings →
        /// Main that the methods below use for the connection string, so both must match the
        /// shipped appsettings.json.
        /// </summary>
        public override string ConnectionStringTree
        {
            get
            {
                return "ConnectionStrings";
            }
        }

        public override string DatabaseConnectionStringKey
        {
            get
            {
                return "name";
            }
        }

        public override bool IsTopShelf
        {
            get
            {
                return false;
            }
        }

        public override string DatabaseConnectionStringValue
        {
            get
            {
                return "Main";
            }
        }

        public override string ConnectionStringAttribute
        {
            get
            {
                return "connectionString";
            }
        }

        public override string ExecutableName
        {
            get
            {
                return "GalraNo.Api.Core.Cloud.RelayClient.exe";
            }
        }

        public override List<System.Version> IncompatibleVersions { get; }

        public override string GatewayProductName
        {
            get
            {
                return "Galrano.Api.Core.RelayClient";
            }
        }

        public override string ConfigurationFileName
        {
            get
            {
                return "appsettings.json";
            }
        }

        /// <summary>
        /// Same text as ExecutableName without the ".exe" extension.
        /// </summary>
        public override string ProcessName
        {
            get
            {
                return "GalraNo.Api.Core.Cloud.RelayClient";
            }
        }

        public override string ProductName
        {
            get
            {
                return "Relay Client";
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.RelayClient;
            }
        }

        public override void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings, ProductVersionResponse productResponse, string configurationFilePath, string serviceName, string siteId)
        {
            var fileText = System.IO.File.ReadAllText(configurationFilePath);
            dynamic settings = JsonConvert.DeserializeObject(fileText);
            // Assigning through the dynamic indexer sets this top-level key, adding it if the file
            // lacks it; GetCurrentEnvironment is called again for HostAddress below rather than
            // reused.
            settings[ManagementApiUrlKey] = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            // The ConnectionStrings section must already exist in the file: only the Main entry
            // beneath it is assigned, and indexing into a missing section fails before anything is
            // written.
            settings[this.ConnectionStringTree][this.DatabaseConnectionStringValue] = databaseSettings.ConnectionString;
            settings["HostAddress"] = _currentEnvironment.GetCurrentEnvironment().RelayHostUrl;
            // The file is only overwritten after all three values are set, so a failure above
            // leaves the original text untouched.
            string output = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(configurationFilePath, output);
        }


        public override string GetConnectionString(string configurationFilePath)
        {
            var fileText = System.IO.File.ReadAllText(configurationFilePath);
            dynamic settings = JsonConvert.DeserializeObject(fileText);

            // Returns the Main entry as stored, for example "Server=db01;Database=Main;..." comes
            // back unchanged; a missing section or entry fails at runtime rather than yielding
            // null.
            return settings[ConnectionStringTree][DatabaseConnectionStringValue].ToString();

        }

        public override bool CheckConnection(string connectionString)
        {
            return this._installDataAccess.CheckConnection(connectionString);
        }

        public override bool UpdateConnectionStringConfigurationFile(string connectionString, string configurationFilePath)
        {
            var fileText = System.IO.File.ReadAllText(configurationFilePath);
            dynamic settings = JsonConvert.DeserializeObject(fileText);
            settings[ConnectionStringTree][DatabaseConnectionStringValue] = connectionString;
            string output = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(configurationFilePath, output);
            // Returns true whenever it gets this far; read, parse or write errors surface as
            // exceptions instead of a false result.
            return true;
        }

        public override void WaitForServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string databaseName, string siteId)
        {
            // Passes every argument through unchanged to the helper's update-services wait.
            _serviceInformationHelper.WaitForUpdateServicesToUninstall(galraNoServices, licensedServerNameEscaped, databaseName, siteId);
        }
    }
}
