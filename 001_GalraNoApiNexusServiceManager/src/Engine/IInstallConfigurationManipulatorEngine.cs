/*
 * Declares operations that create, update and strip an install configuration kept as JSON, driven
 * by product version request and response models.
 */
using Newtonsoft.Json.Linq;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IInstallConfigurationManipulatorEngine
    {
        /// <summary>
        /// Takes and returns the configuration as a JSON string, while
        /// CreateInstallConfigurationJson returns a JObject.
        /// </summary>
        string RemoveApiNodeFromInstallConfigurationJson(string installConfiguration);

        /// <summary>
        /// Creates the default install configuration
        /// </summary>
        /// <param name="awsGatewayRequest"></param>
        /// <param name="awsGatewayResponse"></param>
        /// <returns></returns>
        JObject CreateInstallConfigurationJson(ProductVersionRequest awsGatewayRequest,
            ProductVersionResponse awsGatewayResponse);

        /// <summary>
        /// Combines the existing JSON string with the request, response and database settings, and
        /// returns the result as a string.
        /// </summary>
        string UpdateInstallConfigurationJson(string installConfiguration, ProductVersionRequest awsGatewayRequest,
            ProductVersionResponse awsGatewayResponse,
            IApiDatabase settings);
    }
}
