/*
 * Builds, prunes and fills in a JSON install configuration for three products, choosing what to
 * write from the product name in a version response. CreateInstallConfigurationJson emits the full
 * layout: an InstallConfiguration root holding Nexus, NGGO and Mobile sections, with a
 * Nexus.ApiInstances array whose entry 0 holds Edge nodes and entry 1 Rosetta nodes.
 * UpdateInstallConfigurationJson and RemoveApiNodeFromInstallConfigurationJson take that JSON back
 * as text, edit it by fixed paths and array positions, and return it re-serialized. Host-specific
 * values come from the local machine name, the database settings and the current environment.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class InstallConfigurationManipulatorEngine : IInstallConfigurationManipulatorEngine
    {
        /// <summary>
        /// Supplies the StagingTypeEnvironment value that both the create and update paths write as
        /// ApiCloudEnvironment.
        /// </summary>
        private readonly ICurrentEnvironment _currentEnvironment;
        #region Properties 

        /// <summary>
        /// Only the create path reads database settings through this factory; the update path takes
        /// them as a parameter instead.
        /// </summary>
        private readonly ISettingsFactory _settingsFactory;

        #endregion Properties  

        #region Constructors 

        public InstallConfigurationManipulatorEngine(ISettingsFactory settingsFactory, ICurrentEnvironment currentEnvironment)
        {
            _settingsFactory = settingsFactory;
            _currentEnvironment = currentEnvironment;
        }

        #endregion Constructors 

        #region Methods 

        public JObject CreateInstallConfigurationJson(ProductVersionRequest productVersionRequest, ProductVersionResponse productVersionResponse)
        {
            // Settings are read once per call; their escaped server name and database form the
            // instance segment, e.g. server SRV and database DB give SRV.DB.
            var apiDatabaseSettings = _settingsFactory.GetOrCreateSetting<IApiDatabase>();
            // Every value starts empty, so a product whose name matches no branch still gets the
            // full layout filled with empty strings. The NGGO and Mobile values are never assigned
            // here and stay empty until an update.
            string lbRegistrationUri = string.Empty;
            string edgePlsrUri = string.Empty;
            string apiEdgeInstance = string.Empty;
            string nggoPlsrUri = string.Empty;
            string apiMobilePlsrUri = string.Empty;
            string mobileInstallDate = string.Empty;
            string apiRosettaInstance = string.Empty;
            string nexusHost = string.Empty;
            string installedDate = string.Empty;
            string apiCloudEnvironment = string.Empty;
            string siteId = string.Empty;
            string instanceName = string.Empty;
            string nggoInstallDate = string.Empty;

            if (productVersionResponse.ProductName == "GalraNo.Api.Edge")
            {
                lbRegistrationUri = $"http://{Environment.MachineName}:888/{apiDatabaseSettings.LicensedServerNameEscaped}.{apiDatabaseSettings.Database}.ApiEdge/{productVersionResponse.ProductVersion}/NexusGateway/_lbinternal/api-instances";
                edgePlsrUri = $"http://{Environment.MachineName}:888/{apiDatabaseSettings.LicensedServerNameEscaped}.{apiDatabaseSettings.Database}.ApiEdge/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService";
                apiEdgeInstance = Environment.MachineName;
            }

            // Here NexusHost is the database server name, whereas the update path writes the local
            // machine name. The date uses the invariant culture so its text does not vary with the
            // host's locale.
            if (productVersionResponse.ProductName == "GalraNo.Api.Nexus.RelayClient")
            {
                nexusHost = apiDatabaseSettings.ServerName;
                installedDate = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
                apiCloudEnvironment = _currentEnvironment.GetCurrentEnvironment().StagingTypeEnvironment;
                siteId = productVersionRequest.SiteId;
                instanceName = $"{apiDatabaseSettings.LicensedServerNameEscaped}.{apiDatabaseSettings.Database}";
            }

            // The incoming name checked is GalraNo.Rosetta.Api, while the entry written below
            // names the product GalraNo.Api.Rosetta.
            if (productVersionResponse.ProductName == "GalraNo.Rosetta.Api")
            {
                apiRosettaInstance = Environment.MachineName;
            }

            JProperty nexusHostProperty = new JProperty("NexusHost", nexusHost);
            JProperty installDateProperty = new JProperty("InstallDate", installedDate);
            // The three InstallDate and the three PlsrUri properties end up in different objects
            // (Nexus, NGGO, Mobile), so their names do not clash.
            JProperty installDateNgGoProperty = new JProperty("InstallDate", nggoInstallDate);
            JProperty installDateMobileProperty = new JProperty("InstallDate", mobileInstallDate);
            JProperty apiCloudEnvironmentProperty = new JProperty("ApiCloudEnvironment", apiCloudEnvironment);
            JProperty siteIdProperty = new JProperty("SiteId", siteId);
            JProperty isInstalledProperty = new JProperty("IsInstalled", false);
            JProperty instanceNameProperty = new JProperty("InstanceName", instanceName);
            JProperty lbRegistrationUriProperty = new JProperty("LbRegistrationUri", lbRegistrationUri);
            JProperty lbLocalModeUriProperty = new JProperty("LbLocalModeUri", "listening url for local mode api");
            JProperty apiEdgeUriProperty = new JProperty("ApiEdgeUri", "same as local mode uri");
            JProperty edgePlsrUriProperty = new JProperty("PlsrUri", edgePlsrUri);
            JProperty nggoPlsrUriProperty = new JProperty("PlsrUri", nggoPlsrUri);
            JProperty apiMobilePlsrUriProperty = new JProperty("PlsrUri", apiMobilePlsrUri);
            JProperty registrationUriProperty = new JProperty("UoRegistrationUri", "Has Not Been Implemented");
            JProperty edgeProductNameProperty = new JProperty("ProductName", "GalraNo.Api.Edge");
            // The node array always holds exactly one string, which is empty when the product is
            // not Edge, so a fresh configuration reads InstalledNodes: [""] rather than an empty
            // array.
            JProperty edgeNodeProperty = new JProperty("InstalledNodes", new JArray(apiEdgeInstance));
            JObject edgeProperty = new JObject(edgeProductNameProperty, edgeNodeProperty);
            JProperty rosettaProductNameProperty = new JProperty("ProductName", "GalraNo.Api.Rosetta");
            JProperty rosettaNodeProperty = new JProperty("InstalledNodes", new JArray(apiRosettaInstance));
            JObject rosettaProperty = new JObject(rosettaProductNameProperty, rosettaNodeProperty);
            // Order matters: the other two methods find Edge at index 0 and Rosetta at index 1.
            JProperty apiInstanceProperty = new JProperty("ApiInstances", new JArray(edgeProperty, rosettaProperty));
            JObject installConfigurationNexusJObject = new JObject(nexusHostProperty, installDateProperty, apiCloudEnvironmentProperty, siteIdProperty, isInstalledProperty, instanceNameProperty, lbRegistrationUriProperty, lbLocalModeUriProperty, apiEdgeUriProperty, edgePlsrUriProperty, registrationUriProperty, apiInstanceProperty);
            JObject installConfigurationNgGoJObject = new JObject(installDateNgGoProperty, nggoPlsrUriProperty);
            JProperty nexusProperty = new JProperty("Nexus", installConfigurationNexusJObject);
            JProperty nggoProperty = new JProperty("NGGO", installConfigurationNgGoJObject);
            JProperty mobileProperty = new JProperty("Mobile", new JObject( installDateMobileProperty, apiMobilePlsrUriProperty));
            JObject installConfigurationJson = new JObject(nexusProperty, nggoProperty, mobileProperty);
            // The single InstallConfiguration root is the path both other methods start from.
            return new JObject (new JProperty("InstallConfiguration", installConfigurationJson));
        }
         
        /// <summary>
        /// Drops the local machine from the Edge node list only; Rosetta nodes are left as they
        /// are. The input must have the layout from CreateInstallConfigurationJson, because the
        /// path is indexed without checks.
        /// </summary>
        public string RemoveApiNodeFromInstallConfigurationJson(string installConfiguration)
        {
            var machineName = Environment.MachineName;
            dynamic jsonObject = JsonConvert.DeserializeObject(installConfiguration);
            var edgeNodes = jsonObject["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"];
            var edgeNodesText = edgeNodes.ToString();
            // The check is a substring test on the array's serialized text, while List.Remove then
            // drops only the first element equal to the name, case-sensitively. If the text
            // matches but no element equals the name, the list is written back unchanged.
            if (edgeNodesText.Contains(machineName))
            {
                System.Collections.Generic.List<string> edgeNodeNames = edgeNodes.ToObject<System.Collections.Generic.List<string>>();
                edgeNodeNames.Remove(machineName);
                jsonObject["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"] = JArray.FromObject(edgeNodeNames);
            }
            return jsonObject.ToString();
        }


        /// <summary>
        /// Fills in the parts of the configuration that belong to the installing product and
        /// records this machine as a node. The database settings come from the caller rather than
        /// from the settings factory.
        /// </summary>
        public string UpdateInstallConfigurationJson(string installConfiguration, ProductVersionRequest productVersionRequest, ProductVersionResponse productVersionResponse, IApiDatabase setting)
        {
            // These names stay empty unless the Edge or Rosetta branch sets them, and an empty
            // name adds no node below.
            string machineName = string.Empty;
            System.Collections.Generic.List<string> applications = new System.Collections.Generic.List<string>();
            string rosettaMachineName = string.Empty;

            dynamic jsonObject = JsonConvert.DeserializeObject(installConfiguration);

            if (productVersionResponse.ProductName == "GalraNo.Api.Nexus.RelayClient")
            {
                // Unlike the Edge URIs, these use the default port, have no .ApiEdge suffix, and
                // end in a quoted query value, e.g. ?productName="NGGO".
                var nggoRegistrationUri = $"http://{Environment.MachineName}/{setting.LicensedServerNameEscaped}.{setting.Database}/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService?productName=\"NGGO\"";
                var mobileRegistrationUri = $"http://{Environment.MachineName}/{setting.LicensedServerNameEscaped}.{setting.Database}/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService?productName=\"MOBILE\"";
                jsonObject["InstallConfiguration"]["NGGO"]["PlsrUri"] = nggoRegistrationUri;

                jsonObject["InstallConfiguration"]["Mobile"]["PlsrUri"] = mobileRegistrationUri;

                jsonObject["InstallConfiguration"]["NGGO"]["InstallDate"] = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);

                jsonObject["InstallConfiguration"]["Mobile"]["InstallDate"] = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);

                jsonObject["InstallConfiguration"]["Nexus"]["NexusHost"] = Environment.MachineName;
                jsonObject["InstallConfiguration"]["Nexus"]["ApiCloudEnvironment"] = _currentEnvironment.GetCurrentEnvironment().StagingTypeEnvironment;
                // Stored as a DateTime value, not as the invariant-culture string used for the
                // NGGO and Mobile dates, so Newtonsoft writes it in its own date format (ISO 8601
                // by default).
                jsonObject["InstallConfiguration"]["Nexus"]["InstallDate"] = DateTime.Now;
                jsonObject["InstallConfiguration"]["Nexus"]["InstanceName"] = $"{setting.LicensedServerNameEscaped}.{setting.Database}";
                // In this code only the relay client branch sets IsInstalled, so the flag turns
                // true only once that product is installed.
                jsonObject["InstallConfiguration"]["Nexus"]["IsInstalled"] = true;
            }

            if (productVersionResponse.ProductName == "GalraNo.Api.Edge")
            {
                machineName = Environment.MachineName;
                var kongLbRegistrationUri = $"http://{Environment.MachineName}:888/{setting.LicensedServerNameEscaped}.{setting.Database}.ApiEdge/{productVersionResponse.ProductVersion}/NexusGateway/_lbinternal/api-instances";
                var lbPlsrUri = $"http://{Environment.MachineName}:888/{setting.LicensedServerNameEscaped}.{setting.Database}.ApiEdge/GalraNo.Api.Nexus.PLSR/{productVersionResponse.ProductVersion}/UserRegistrationService";
                // The Edge PlsrUri goes into the Nexus section; the NGGO and Mobile PlsrUri values
                // are written only by the relay client branch.
                jsonObject["InstallConfiguration"]["Nexus"]["SiteId"] = productVersionRequest.SiteId;

                jsonObject["InstallConfiguration"]["Nexus"]["InstanceName"] = $"{setting.LicensedServerNameEscaped}.{setting.Database}";
                jsonObject["InstallConfiguration"]["Nexus"]["LbRegistrationUri"] = kongLbRegistrationUri;
                jsonObject["InstallConfiguration"]["Nexus"]["PlsrUri"] = lbPlsrUri;
            }

            if (productVersionResponse.ProductName == "GalraNo.Rosetta.Api")
            {
                rosettaMachineName = Environment.MachineName;
            }

            // ConfiguredApps is optional. CreateInstallConfigurationJson does not emit it, and a
            // missing key gives null here, so the block is then skipped.
            var configuredApps = jsonObject["InstallConfiguration"]["Nexus"]["ConfiguredApps"];

            if (configuredApps != null)
            {
                var configuredAppsString = configuredApps.ToString();
                foreach (string application in applications.Where(a => a != string.Empty))
                {
                    if (!configuredAppsString.Contains(application))
                    {
                        configuredApps.Add(application);
                    }
                }

                jsonObject["InstallConfiguration"]["Nexus"]["ConfiguredApps"] = configuredApps;
            }

            // Index 0 is the Edge entry laid out by the create method.
            var edgeNodes = jsonObject["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"];
            System.Collections.Generic.List<string> edgeNodeNames = edgeNodes.ToObject<System.Collections.Generic.List<string>>();
            // Whole names are compared, ignoring case as machine names do. An empty name (any
            // product but Edge) adds nothing.
            if (machineName != string.Empty && !edgeNodeNames.Contains(machineName, StringComparer.OrdinalIgnoreCase))
            {
                // The name is appended in place, so existing entries stay, including the empty
                // string left by the create method; e.g. [""] becomes ["", "WEB02"].
                edgeNodes.Add(machineName);
            }

            jsonObject["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"] = edgeNodes;

            // Index 1 is the Rosetta entry. Names are again compared whole and case-insensitively,
            // and nothing is added when the product is not Rosetta.
            var rosettaNodes = jsonObject["InstallConfiguration"]["Nexus"]["ApiInstances"][1]["InstalledNodes"];
            System.Collections.Generic.List<string> rosettaNodeNames = rosettaNodes.ToObject<System.Collections.Generic.List<string>>();
            if (rosettaMachineName != string.Empty && !rosettaNodeNames.Contains(rosettaMachineName, StringComparer.OrdinalIgnoreCase))
            {
                rosettaNodes.Add(rosettaMachineName);
            }

            jsonObject["InstallConfiguration"]["Nexus"]["ApiInstances"][1]["InstalledNodes"] = rosettaNodes;

            // JToken.ToString returns the edited tree as indented JSON text.
            return jsonObject.ToString();
        }
        #endregion Methods 
    }
}
