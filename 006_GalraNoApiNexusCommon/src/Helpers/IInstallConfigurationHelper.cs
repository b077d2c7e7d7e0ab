/*
 * Builds and edits the install configuration JSON from a product version request, its response and
 * the database connection parts. Creation returns a JObject, while update and API-node removal
 * take the configuration as a string and return a string.
 */
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using Newtonsoft.Json.Linq;

namespace GalraNo.Api.Nexus.Common.Helpers
{
    public interface IInstallConfigurationHelper
    {
        JObject CreateInstallConfigurationJson(ProductVersionRequest productVersionRequest, ProductVersionResponse productVersionResponse, DatabaseConnectionComponents databaseSettings);
        string UpdateInstallConfigurationJson(string installConfiguration, ProductVersionRequest productVersionRequest, ProductVersionResponse productVersionResponse, DatabaseConnectionComponents databaseSettings);
        string RemoveApiNodeFromInstallConfigurationJson(string installConfiguration);
    }
}
