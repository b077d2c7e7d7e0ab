using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalraNo.Api.Nexus.Common.Helpers {

    /// <summary>
    /// Builds and edits the JSON installation record. The record's shape comes from
    /// CreateInstallConfigurationJson, and the other methods index into it by key and array
    /// position.
    /// </summary>
    public class InstallConfigurationHelper : IInstallConfigurationHelper
    {
        private readonly ICurrentEnvironment _currentEnvironment;

        public InstallConfigurationHelper(ICurrentEnvironment currentEnvironment) {
            _currentEnvironment = currentEnvironment;
        }

        /// <summary>
        /// Formats the InstallConfiguration JSON blob
        /// </summary>
        /// <param name="productVersionRequest">The ProductVerisonRequest object from IIS.</param>
        /// <param name="productVersionResponse">The ProductVerisonResponse object from IIS.</param>
        /// <param name="databaseSettings">The DatabaseConnectionComponents with the information from the appsettings for the web.config environment</param>
        /// <returns>JSON block containing install configuration information for the specified environment.</returns>
        public JObject CreateInstallConfigurationJson(ProductVersionRequest productVersionRequest,
            ProductVersionResponse productVersionResponse,
            DatabaseConnectionComponents databaseSettings) {

            // Strings that will contain the information for each product's key information.
            var nggoPlsrUri = String.Empty;
            var mobilePlsrUri = String.Empty;
            var tRex = String.Empty;
            var nggoInstallDate = String.Empty;
            var mobileInstallDate = String.Empty;

            // If we are processing for an installation through NGGO/Edge, this will contain all the necessary URLs for NGGO.
            var managedApiHost = string.Empty;
            var apiEdgeUri = string.Empty;
            var apiIpAddr = string.Empty;
            var nexusHost = string.Empty;
            var installDate = string.Empty;
            var apiCloudEnvironment = string.Empty;
            var siteId = string.Empty;
            var instanceName = string.Empty;

            // Query for the environment
            var env = _currentEnvironment.GetCurrentEnvironment();

            /*
             * If the product being requested is NGGO, then this is what we will add to the json file.
             */
            if (productVersionResponse.ProductName == "GalraNo.Api.Edge") {
                managedApiHost = $"http://{Environment.MachineName}:888/{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}.ApiEdge/{productVersionResponse.ProductVersion}/NexusGateway/_lbinternal/api-instances";
                apiEdgeUri = $"http://{Environment.MachineName}:888/{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}.ApiEdge/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService";
                apiIpAddr = Environment.MachineName;
            }

            /*
             * If the product being requested is Relay Client, then this is what we will add to the json file.
             */
            if(productVersionResponse.ProductName == "GalraNo.Api.Nexus.RelayClient") {
                nexusHost = databaseSettings.ServerName;
                // Local time, formatted with the invariant culture so the text does not depend on
                // the server's culture settings.
                installDate = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                // A null environment leaves ApiCloudEnvironment as a JSON null instead of
                // throwing.
                apiCloudEnvironment = env?.StagingTypeEnvironment;
                siteId = productVersionRequest.SiteId;
                // Same "server.database" form as InstanceName in UpdateInstallConfigurationJson,
                // so repeated installs write identical values.
                instanceName = $"{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}";
            }

            /*
             * If the product being requested is Rosetta, then this is what we will add to the json file.
             */
            if (productVersionResponse.ProductName == "Galrano.Rosetta")
            {
                tRex = Environment.MachineName;
            }

            // Generate the desired object
            var nexusJson = new JObject(
                new JProperty("NexusHost", nexusHost),
                new JProperty("InstallDate", installDate),
                new JProperty("ApiCloudEnvironment", apiCloudEnvironment),
                new JProperty("SiteId", siteId),
                new JProperty("IsInstalled", false),
                new JProperty("InstanceName", instanceName),
                new JProperty("LbRegistrationUri", managedApiHost),
                new JProperty("LbLocalModeUri", "listening url for local mode api"),
                new JProperty("ApiEdgeUri", "same as local mode uri"),
                new JProperty("PlsrUri", apiEdgeUri),
                new JProperty("UoRegistrationUri", "Has Not Been Implemented"),
                new JProperty("ApiInstances", new JArray(
                    new JObject(
                        new JProperty("ProductName", "GalraNo.Api.Edge"),
                        new JProperty("InstalledNodes", new JArray(
                            apiIpAddr
                        ))
                    ),
                    new JObject(
                        new JProperty("ProductName", "GalraNo.Api.Rosetta"),
                        new JProperty("InstalledNodes", new JArray(
                            tRex
                        ))
                    )
                ))
            );
            
            // The NGGO and Mobile blocks start empty and are only filled in by a later Relay
            // Client update.
            var nggoJson = new JObject(
                new JProperty("InstallDate", nggoInstallDate),
                new JProperty("PlsrUri", nggoPlsrUri)
            );

            var mobileJsonObject = new JObject(
                new JProperty("InstallDate", mobileInstallDate),
                new JProperty("PlsrUri", mobilePlsrUri)
            );

            // Generate the desired object
            return new JObject(
                    new JProperty("InstallConfiguration",
                        new JObject(
                            new JProperty("Nexus", nexusJson),
                            new JProperty("NGGO", nggoJson),
                            new JProperty("Mobile", mobileJsonObject)
                            ))
                );
        }

        /// <summary>
        /// Modifies the existing InstallConfiguration JSON blob
        /// </summary>
        /// <param name="installConfiguration">The InstallConfiguration blob from the database.</param>
        /// <param name="productVersionRequest">The ProductVerisonRequest object from IIS.</param>
        /// <param name="productVersionResponse">The ProductVerisonResponse object from IIS.</param>
        /// <param name="databaseSettings">The DatabaseConnectionComponents with the information from the appsettings for the web.config environment</param>
        /// <returns>JSON block containing install configuration information for the specified environment.</returns>
        public string UpdateInstallConfigurationJson(string installConfiguration,
            ProductVersionRequest productVersionRequest,
            ProductVersionResponse productVersionResponse,
            DatabaseConnectionComponents databaseSettings) {

            // If we are processing for an installation through NGGO/Edge, this will contain the host name of the node.
            var hostName = string.Empty;

            var configuredApps = new List<string>();
            var rosettaHostName = string.Empty;

            // Query for the environment
            var env = _currentEnvironment.GetCurrentEnvironment();
            
            // The record is read through dynamic JTokens. A missing key anywhere in a chain below
            // yields null, and the next index on it throws at runtime, so the input must have the
            // shape this class creates.
            dynamic installConfigurationJson = JsonConvert.DeserializeObject(installConfiguration);

            /*
             * If the product being requested is Relay Client, we look for the existing URIs in the existing JSON configuration.
             */
            if (productVersionResponse.ProductName == "GalraNo.Api.Nexus.RelayClient") {
                // Unlike the Edge URLs, this has no port 888 and no ".ApiEdge" segment. The query
                // value keeps literal double quotes, as in productName="NGGO".
                var publishedLocationCloud =
                    $"http://{Environment.MachineName}/{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService?productName=\"NGGO\"";
                installConfigurationJson["InstallConfiguration"]["NGGO"]["PlsrUri"] = publishedLocationCloud; 
                var connectModeUrl =
                    $"http://{Environment.MachineName}/{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService?productName=\"MOBILE\"";
                installConfigurationJson["InstallConfiguration"]["Mobile"]["PlsrUri"] = connectModeUrl; 

                // Querying existing products so we can ensure that information is modified/updated properly.
                installConfigurationJson["InstallConfiguration"]["NGGO"]["InstallDate"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                installConfigurationJson["InstallConfiguration"]["Mobile"]["InstallDate"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                // This overwrites the database server name that creation stored with the current
                // machine name.
                installConfigurationJson["InstallConfiguration"]["Nexus"]["NexusHost"] = Environment.MachineName;
                // Unlike creation, this reads env without a null check, so a null environment
                // throws here.
                installConfigurationJson["InstallConfiguration"]["Nexus"]["ApiCloudEnvironment"] = env.StagingTypeEnvironment;
                // This stores a DateTime token, which Json.NET writes as a JSON date. The other
                // InstallDate fields hold invariant-culture strings.
                installConfigurationJson["InstallConfiguration"]["Nexus"]["InstallDate"] = DateTime.Now;
                installConfigurationJson["InstallConfiguration"]["Nexus"]["InstanceName"] = $"{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}";
                installConfigurationJson["InstallConfiguration"]["Nexus"]["IsInstalled"] = true;
            }

            /*
             * If the product being requested is NGGO, we look for the existing URIs in the existing JSON configuration.
             */
            if (productVersionResponse.ProductName == "GalraNo.Api.Edge") {

                // hostName is only set for Edge installs. Other products reach the InstalledNodes
                // step below with the initial value.
                hostName = Environment.MachineName;
                var managedNode = $"http://{Environment.MachineName}:888/{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}.ApiEdge/{productVersionResponse.ProductVersion}/NexusGateway/_lbinternal/api-instances";
                var apiEdgeUri = $"http://{Environment.MachineName}:888/{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}.ApiEdge/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService";

                // This information is vital for Rex's configuration.
                installConfigurationJson["InstallConfiguration"]["Nexus"]["SiteId"] = productVersionRequest.SiteId;
                installConfigurationJson["InstallConfiguration"]["Nexus"]["InstanceName"] = $"{databaseSettings.LicensedServerNameEscaped}.{databaseSettings.Database}";
                installConfigurationJson["InstallConfiguration"]["Nexus"]["LbRegistrationUri"] = managedNode;
                installConfigurationJson["InstallConfiguration"]["Nexus"]["PlsrUri"] = apiEdgeUri;

            }

            /*
             * If configured apps are present, append any app that is not listed yet.
             */
            var configuredAppsToken = installConfigurationJson["InstallConfiguration"]["Nexus"]["ConfiguredApps"];
            // ConfiguredApps is optional, and creation never writes it. This block only runs when
            // the stored record already has the key.
            if (configuredAppsToken != null)
            {
                // The membership test below searches the serialized text of the whole token rather
                // than comparing individual entries.
                var configuredAppsText = configuredAppsToken.ToString();
                foreach (var app in configuredApps.Where(a => a != string.Empty))
                {
                    if (!configuredAppsText.Contains(app))
                        configuredAppsToken.Add(app);
                }

                installConfigurationJson["InstallConfiguration"]["Nexus"]["ConfiguredApps"] = configuredAppsToken;
            }

            // ApiInstances, ProductName, InstalledNodes
            var apiNodes = installConfigurationJson["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"];
            // Whole node names are compared, ignoring case as machine names do. An empty hostName
            // (products other than Edge) is never added.
            if (hostName != string.Empty && !((JArray)apiNodes).Values<string>().Contains(hostName, StringComparer.OrdinalIgnoreCase))
                apiNodes.Add(hostName);

            // Add has already changed the array in place; this assignment stores the same token
            // back.
            installConfigurationJson["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"] = apiNodes;

            // If this isn't populated, then add the new information.
            var rosettaNodes = installConfigurationJson["InstallConfiguration"]["Nexus"]["ApiInstances"][1]["InstalledNodes"];
            var rosettaNodesText = rosettaNodes.ToString();
            if (!rosettaNodesText.Contains(rosettaHostName))
                rosettaNodes.Add(rosettaHostName);

            installConfigurationJson["InstallConfiguration"]["Nexus"]["ApiInstances"][1]["InstalledNodes"] = rosettaNodes;

            // JToken.ToString writes indented JSON.
            return installConfigurationJson.ToString();
        }

        /// <summary>
        /// Modifies the existing InstallConfiguration JSON blob
        /// </summary>
        /// <param name="installConfiguration">The InstallConfiguration blob from the database.</param>
        public string RemoveApiNodeFromInstallConfigurationJson(string installConfiguration) {
            // Only the current machine is removed, and only from the Edge entry at index 0. The
            // Rosetta nodes are left unchanged.
            var hostName = Environment.MachineName;

            dynamic installConfigurationJson = JsonConvert.DeserializeObject(installConfiguration);

            var installedNodes = installConfigurationJson["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"];
            // This is a substring search on the array's text, so the Remove below may find no
            // exact entry. In that case the list is written back unchanged.
            var installedNodesText = installedNodes.ToString();
            if (installedNodesText.Contains(hostName)) {
                List<string> apiNodes = installedNodes.ToObject<List<string>>();
                // List.Remove drops only the first exact match, so duplicate entries of the same
                // host stay.
                apiNodes.Remove(hostName);
                // The node list is replaced by a new array built from the filtered list.
                installConfigurationJson["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"] = JArray.FromObject(apiNodes);
            }
            
            return installConfigurationJson.ToString();
        }


    }
}
