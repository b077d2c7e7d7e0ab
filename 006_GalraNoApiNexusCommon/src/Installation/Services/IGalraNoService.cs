/*
 * Describes one installable product service: its names, executable, log folder and
 * configuration-file keys, plus the hooks that install steps call to edit configuration before and
 * after installing, update the database, build command-line arguments and wait for services to
 * come up or go down. Derived interfaces add product-specific members, a context root or internal
 * arguments, or are empty markers that give each product its own type.
 */
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    public interface IGalraNoService
    {
        string ServiceName { get; }
        string LogFolderName { get; }
        string ManagementApiUrlKey { get; }
        bool IsLegacyService { get; }
        ServiceType ServiceType { get; }
        string GatewayProductName { get; }
        bool IsTopShelf { get; }
        string ConfigurationFileName { get; }
        string ExecutableName { get; }
        string ProcessName { get; }
        string ConnectionStringTree { get; }
        string DatabaseConnectionStringKey { get; }
        string DatabaseConnectionStringValue { get; }
        string ConnectionStringAttribute { get; }
        string ProductName { get; }
        List<System.Version> IncompatibleVersions { get; }

        /// <summary>
        /// Runs before the service is registered and receives the product response and the service
        /// name; the after-install variant gets neither.
        /// </summary>
        void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings, ProductVersionResponse productResponse, string configurationFilePath, string serviceName, string siteId);
        void WriteToConfigurationFileAfterInstall(DatabaseConnectionComponents databaseSettings, string configurationFilePath, string siteId);
        void UpdateDatabaseOnInstall(InstallStepsContext installStepsContext);
        void UpdateDatabaseOnUninstall(InstallStepsContext installStepsContext);
        /// <summary>
        /// Takes the whole list of services, so one call can wait on all of them; only the install
        /// variant gets a CancellationToken, so waiting on uninstall cannot be cancelled through
        /// this contract.
        /// </summary>
        void WaitForServicesToInstall(CancellationToken cancellationToken, List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string databaseName, string siteId);
        void WaitForServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string databaseName, string siteId);
        /// <summary>
        /// Returns the install argument string; the service account arrives as
        /// IDomainAccountCredentials, whose password is a SecureString.
        /// </summary>
        string BuildArguments(DatabaseConnectionComponents setting, ProductVersionResponse mgmtApiResponse, IDomainAccountCredentials serviceAccount, string servicePath);
        string BuildUninstallArguments(DatabaseConnectionComponents requestDatabaseSettings, string basePath);
        void ConfigureExternalProcessAfterUninstall();
        string GetConfigurationFilePath(string servicePath);
        string GetConnectionString(string configurationFilePath);
        XmlDocument SetUpXmlDocument(string configurationFilePath);
        /// <summary>
        /// Returns int?, so callers must handle a port number that is absent.
        /// </summary>
        int? GetPortNumber(string servicePath);
        bool UpdateConnectionStringConfigurationFile(string connectionString, string configurationFilePath);
        bool CheckConnection(string connectionString);
    }

    public interface IApiEdgeService : IGalraNoService
    {
        string GetContextRoot(string servicePath);
    }

    public interface IRosettaService : IGalraNoService
    {
        /// <summary>
        /// basePath defaults to the empty string, so callers may leave it out.
        /// </summary>
        string BuildInternalArguments(DatabaseConnectionComponents databaseSettings, ProductVersionResponse productResponse, string basePath = "");
    }

    public interface IPlsrService : IGalraNoService { }
    public interface IRelayClientService : IGalraNoService { }
    public interface IUpdateService : IGalraNoService { }
    public interface IIdentityProviderService : IGalraNoService { }
}
