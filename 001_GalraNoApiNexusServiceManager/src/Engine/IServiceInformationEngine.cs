using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using System.Collections.Generic;
using System.Security;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IServiceInformationEngine
    {
        /// <summary>
        /// Creates a service info model populated from configuration.
        /// It does not use any cache and is intended for scenarios where
        /// the service info is required to be refreshed.
        /// </summary>
        /// <param name="serviceName">Name of the service to retrieve</param>
        /// <param name="services">List of services to retrieve</param>
        /// <param name="licensedServerNameEscaped">Database server name</param>
        /// <param name="database">Database name</param>
        /// <param name="password">Password containing access</param>
        /// <returns>Service Info model</returns>
        ServiceInfo CreateServiceInfoWithoutCache(string serviceName, List<ServiceInfo> services,
            string licensedServerNameEscaped, string database, SecureString password);

        /// <summary>
        /// Returns service controller
        /// </summary>
        /// <param name="serviceName">Service controller we are trying to find for</param>
        /// <returns>Service Controller</returns>
        ServiceController GetServiceController(string serviceName);

        /// <summary>
        /// Get services controllers
        /// </summary>
        /// <returns>List of service info models</returns>
        List<ServiceInfo> LoadServices();

        /// <summary>
        /// Returns service controller
        /// </summary>
        /// <param name="serviceName">Service controller we are trying to find for</param>
        /// <returns>Service Controller</returns>
        ServiceController CheckIfServiceExists(string serviceName);

        /// <summary>
        /// Returns bool if all services are installed
        /// </summary>
        bool CheckIfAllServicesExist(IEnumerable<IGalraNoService> galraNoServices);

        /// <summary>
        /// Retrieves information about the registered service when the gateway is part of the current environment
        /// </summary>
        /// <param name="gatewayName">The gateway name</param>
        /// <returns>Service info or null if not found</returns>
        ServiceInfo GetServiceInformation(string gatewayName);


        /// <summary>
        /// Retrieves the file system directory for the service
        /// </summary>
        /// <param name="serviceInfo">Service information</param>
        /// <returns>The directory being used for the installed service</returns>
        string GetServiceDirectory(ServiceInfo serviceInfo);

        /// <summary>
        /// Retrieves the version of the service installed in the given directory
        /// </summary>
        /// <param name="parentDirectory">Directory of the installed service</param>
        string GetServiceVersion(string parentDirectory);

        /// <summary>
        /// First figures out the version for the gateway based on the service (installation id)
        /// then based on the gateway product name, gets the version of the GalraNoEhr from the version file
        /// in the installed service.
        /// If not found, it returns empty
        /// </summary>
        /// <param name="gatewayProductName">The product name of the API Gateway service being checked for version</param>
        /// <returns>The version found, or empty</returns>
        Task<string> GetVersion(string gatewayProductName);

        /// <summary>
        /// Returns service controller
        /// </summary>
        /// <param name="gatewayName">Gateway name of the service controller we are trying to find</param>
        /// <returns>Service Controller</returns>
        ServiceController GetServiceControllerWithGatewayName(string gatewayName);

        /// <summary>
        /// Verifies if several services exist and are installed on the local machine
        /// Optionally, can check if the connection string matches when provided with server, database, and password
        /// </summary>
        /// <param name="serverName">servername of the connection string</param>
        /// <param name="database">database of the connection string</param>
        /// <param name="password">password of the connection string</param>
        /// <param name="galraNoServices">services to check for</param>
        bool CheckIfServicesAreInstalledLocally(string serverName, string database, SecureString password, IEnumerable<IGalraNoService> galraNoServices);
    }
}
