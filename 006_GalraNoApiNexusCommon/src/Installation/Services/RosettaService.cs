/*
 * Describes the Rosetta API service to the installer: its executable and XML configuration file
 * names, a version it treats as incompatible, and how its service host arguments and configuration
 * are produced. Install and uninstall both build command-line arguments through
 * BuildInternalArguments. That method encrypts the database credentials, finds the agent options
 * file under a base path and logs the result with the password masked. After install, the XML
 * configuration gets the site id and an instance name built from the licensed server and database.
 * Connection checks go to the injected data access.
 */
namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    using System;
    using System.Collections.Generic;

    using GalraNo.Api.Common.Logger;
    using GalraNo.Api.Nexus.Common.DataAccess;
    using GalraNo.Api.Nexus.Common.Enums;
    using GalraNo.Api.Nexus.Common.Extensions;
    using GalraNo.Api.Nexus.Common.Installation.Managers;
    using GalraNo.Api.Nexus.Common.Models;
    using GalraNo.Api.Nexus.Common.Providers.FileSystem;
    using GalraNo.Api.Nexus.Common.Utils;
    using GalraNo.Api.Nexus.Common.Validation;

    public class RosettaService : GalraNoService, IRosettaService
    {
        private readonly ILogger _logger;
        private readonly IConfigurationFileProvider _configurationFileProvider;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IInstallManager _installManager;
        private readonly IInstallDataAccess _installDataAccess;

        public RosettaService(ILogger logger, IConfigurationFileProvider configurationFileProvider, IFileSystemProvider fileSystemProvider, IInstallManager installManager, IInstallDataAccess installDataAccess)
        {
            _logger = logger;
            _configurationFileProvider = configurationFileProvider;
            _fileSystemProvider = fileSystemProvider;
            _installManager = installManager;
            _installDataAccess = installDataAccess;
        }

        public override string ExecutableName
        {
            get
            {
                return "GalraNo.Rosetta.Api.exe";
            }
        }

        public override string ProcessName { get; }

        /// <summary>
        /// Slash-separated path naming the section of the XML configuration that holds the database
        /// settings, unlike the JSON key used by the relay client.
        /// </summary>
        public override string ConnectionStringTree
        {
            get
            {
                return "rosettaSection/database";
            }
        }

        public override string DatabaseConnectionStringKey
        {
            get
            {
                return "key";
            }
        }

        public override string DatabaseConnectionStringValue
        {
            get
            {
                return "Database";
            }
        }

        public override string ConnectionStringAttribute
        {
            get
            {
                return "value";
            }
        }

        public override string GatewayProductName
        {
            get
            {
                return "GalraNo.Rosetta.Api";
            }
        }

        public override string ConfigurationFileName
        {
            get
            {
                return "RosettaMgr.Exe.config";
            }
        }

        /// <summary>
        /// Builds a new list on every read, so a caller that changes it cannot affect later reads;
        /// 5.8.3 is the only version listed.
        /// </summary>
        public override List<System.Version> IncompatibleVersions
        {
            get
            {
                return new List<System.Version>() { new System.Version(5, 8, 3) };
            }
        }

        public override string ProductName
        {
            get
            {
                return "Rosetta API";
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.RosettaService;
            }
        }

        /// <summary>
        /// Shared by BuildArguments and BuildUninstallArguments; throws if databaseSettings is null
        /// or if the options file is missing, so the caller gets no arguments for a folder without
        /// that file.
        /// </summary>
        public string BuildInternalArguments(DatabaseConnectionComponents databaseSettings, ProductVersionResponse productResponse, string basePath = "")
        {
            Check.Argument.IsNotNull(databaseSettings, nameof(databaseSettings));

            // The extension methods turn the plain user id and password into encrypted forms, and
            // only these encrypted values go onto the command line.
            var encryptedAppUid = databaseSettings.UserId.ToGalraNoEncryptedUid();
            var encryptedAppPwd = databaseSettings.Password.ToGalraNoEncryptedPassword();
            var serverName = databaseSettings.ServerName;
            var databaseName = databaseSettings.Database;
            if (string.IsNullOrWhiteSpace(basePath))
            {
                // With no base path, the new version's folder is resolved here. Uninstall passes a
                // null product response, so it relies on a non-empty base path to skip this lookup.
                basePath = _installManager.GetPathForNewVersion(ServiceName, productResponse, databaseSettings);
            }

            // For example, a base path of C:\Services\Rosetta gives
            // C:\Services\Rosetta\Api.agent-options.xml; the existence check goes through the file
            // system provider, not System.IO directly.
            var optionsfile = _fileSystemProvider.Combine(basePath, "Api.agent-options.xml");
            if (!_fileSystemProvider.FileExists(optionsfile))
            {
                throw new Exception("Rosetta Agent Options File Doesn't Exist. Please check the location " + optionsfile);
            }

            // Port 52278 and one day of archived log files are fixed; only credentials, server,
            // database and options file vary with the input.
            var arguments = $"-port:52278 -uid:{encryptedAppUid} -pwd:{encryptedAppPwd} -dbhost:{serverName} -dbname:{databaseName} -archivelogfilesdaystokeep:1 -agentoptionsfile:{optionsfile}";

            // The IsNullOrEmpty guard matters because string.Replace throws when asked to replace
            // an empty string; with a password present, every occurrence of the encrypted value
            // becomes ******** in the logged copy only, while the returned string keeps it.
            var loggedArguments = string.IsNullOrEmpty(encryptedAppPwd) ? arguments : arguments.Replace(encryptedAppPwd, "********");
            _logger.Info($"This is a Rosetta API service host install, using custom arguments: {loggedArguments}");
            return arguments;
        }

        /// <summary>
        /// Validates all three inputs before touching the file, then loads the XML once and applies
        /// both general-section updates to that same document.
        /// </summary>
        public override void WriteToConfigurationFileAfterInstall(DatabaseConnectionComponents databaseSettings, string configurationFilePath, string siteId)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));
            Check.Argument.IsNotNullOrWhiteSpace(siteId, nameof(siteId));
            Check.Argument.IsNotNull(databaseSettings, nameof(databaseSettings));

            // 1.  Update  "rosettaSection/general"    "SiteID"    siteid
            // 2.  Update  "rosettaSection/general"    "InstanceName"  instanceName
            var xmlDocument = _configurationFileProvider.SetUpXmlDocument(configurationFilePath);

            _logger.Debug("IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, SiteId, " + siteId + ", configurationFilePath)");
            _configurationFileProvider.UpdateRosettaGeneralConfiguration(xmlDocument, "SiteId", siteId, configurationFilePath);

            _logger.Debug("Calling IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, InstanceName, " + databaseSettings.LicensedServerNameEscaped + "." + databaseSettings.Database + ", configurationFilePath)");
            // For example, LicensedServerNameEscaped SQL01_INST and Database Main give the
            // instance name SQL01_INST.Main.
            _configurationFileProvider.UpdateRosettaGeneralConfiguration(xmlDocument, "InstanceName", databaseSettings.LicensedServerNameEscaped + "." + databaseSettings.Database, configurationFilePath);
        }

        public override bool CheckConnection(string connectionString)
        {
            return _installDataAccess.CheckConnection(connectionString);
        }

        public override string BuildArguments(DatabaseConnectionComponents setting, ProductVersionResponse productVersionResponse, IDomainAccountCredentials serviceAccount, string servicePath)
        {
            // for rosetta on install the base path is the folder GetServicePathStep chose for the new version
            return BuildInternalArguments(setting, productVersionResponse, servicePath);
        }

        public override string BuildUninstallArguments(DatabaseConnectionComponents setting, string basePath)
        {
            // for rosetta on uninstall the product version is not used
            return BuildInternalArguments(setting, null, basePath);
        }

        /// <summary>
        /// Reported as true here, whereas the relay client reports false.
        /// </summary>
        public override bool IsTopShelf
        {
            get
            {
                return true;
            }
        }
    }
}
