using System;
using System.Linq;
using System.IO;
using System.Xml;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Validation;
using System.Xml.Linq;

namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    /// <summary>
    /// Handles xml and other config file provider
    /// </summary>
    public class ConfigurationFileProvider : IConfigurationFileProvider
    {
        /// <summary>
        /// Local instance of logger
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Configuration File provider default constructor
        /// </summary>
        /// <param name="logger"></param>
        public ConfigurationFileProvider(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Configure Xml Document 
        /// </summary>
        /// <param name="configurationFilePath">configuration file location</param>
        /// <returns></returns>
        public XmlDocument SetUpXmlDocument(string configurationFilePath)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            // A missing file is logged at info level and raised as a plain Exception, not
            // FileNotFoundException.
            if (!File.Exists(configurationFilePath))
            {
                _logger.Info("Unable to locate the service configuration file.");
                throw (new Exception("Configuration File Doesn't Exist."));
            }
            var doc = new XmlDocument();
            // Opened read-only with FileShare.Read, so other readers are not blocked. The stream
            // is closed on return, before any caller saves back to this path.
            using (var file = File.Open(configurationFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                doc.Load(file);
                return (doc);
            }
        }
        /// <summary>
        /// Change settings in app settings for file
        /// </summary>
        ///  <param name="doc">xml file information</param>
        /// <param name="name">key</param>
        /// <param name="value">value</param>
        /// <param name="configurationFilePath">configuration file path</param>
        public bool UpdateAppSettingConfigurationFile(XmlDocument doc, string name, string value, string configurationFilePath)
        {
            //argument validation
            Check.Argument.IsNotNull(doc, nameof(doc));
            Check.Argument.IsNotNullOrWhiteSpace(name, nameof(name));
            Check.Argument.IsNotNullOrWhiteSpace(value, nameof(value));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            //add new settings path in file if not exists
            if (!AddElementIfNotExists(doc, "/configuration", "appSettings", configurationFilePath))
            {
                // False means the document has no /configuration root. Nothing is written in that
                // case.
                return false;
            }

            // An existing entry is matched by key and overwritten rather than duplicated.
            var node = doc.SelectSingleNode("/configuration/appSettings/add[@key='" + name + "']") as XmlElement;

            if (node == null)
            {
                //add new settings key in file if not exists
                node = doc.CreateElement("add");
                node.SetAttribute("key", name);
                // appSettings exists here because AddElementIfNotExists succeeded above.
                var nodeSettings = doc.SelectSingleNode("/configuration/appSettings") as XmlElement;
                nodeSettings?.AppendChild(node);
            }

            node.SetAttribute("value", value);
            // The whole document is written on every call. If appSettings was just created, the
            // file was already saved once.
            doc.Save(configurationFilePath);
            return true;
        }

        /// <summary>
        /// Changed connection string settings in file
        /// </summary>
        /// <param name="doc">xml file information</param>
        /// <param name="name">name</param>
        /// <param name="configurationFilePath">configuration file path</param>
        /// <param name="connectionString">connection String</param>
        public bool UpdateConnectionStringConfigurationFile(XmlDocument doc, string name, string configurationFilePath, string connectionString)
        {
            //argument validation
            Check.Argument.IsNotNull(doc, nameof(doc));
            Check.Argument.IsNotNullOrWhiteSpace(name, nameof(name));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));
            Check.Argument.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));

            //add new settings path in file if not exists
            if (!AddElementIfNotExists(doc, "/configuration", "connectionStrings", configurationFilePath))
            {
                // False means there is no /configuration root, and nothing is written.
                return false;
            }

            var node = doc.SelectSingleNode("/configuration/connectionStrings/add[@name='" + name + "']") as XmlElement;

            if (node == null)
            {
                //add new settings key in file if not exists
                var nodeConnectionStrings = (XmlElement)doc.SelectSingleNode("/configuration/connectionStrings");
                node = doc.CreateElement("add");
                node.SetAttribute("name", name);

                // connectionStrings exists here because AddElementIfNotExists succeeded above.
                nodeConnectionStrings.AppendChild(node);
            }
            // Only connectionString is set. Any other attribute on an existing entry is kept as it
            // was.
            node.SetAttribute("connectionString", connectionString);

            doc.Save(configurationFilePath);
            return true;
        }

        /// <summary>
        /// Changed Rosetta Config file 
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="key">name</param>
        /// <param name="value">value</param>
        /// <param name="configurationFilePath">configuration file path</param>
        public void UpdateRosettaGeneralConfiguration(XmlDocument xmlDocument, string key, string value, string configurationFilePath)
        {
            Check.Argument.IsNotNull(xmlDocument, nameof(xmlDocument));
            Check.Argument.IsNotNullOrWhiteSpace(key, nameof(key));
            Check.Argument.IsNotNullOrWhiteSpace(value, nameof(value));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            // The target file must already exist. This section is never created, so the document
            // is expected to come from that file.
            if (!File.Exists(configurationFilePath))
            {
                _logger.Info("Unable to locate the service configuration file.");
                throw (new Exception("Configuration File Doesn't Exist."));
            }

            var node = xmlDocument.SelectSingleNode($"/configuration/rosettaSection/general/add[@key='{key}']") as XmlElement;

            if (node == null)
            {
                node = xmlDocument.CreateElement("add");
                node.SetAttribute("key", key);
                var nodeGeneral = xmlDocument.SelectSingleNode("/configuration/rosettaSection/general") as XmlElement;
                // A missing general section throws instead of being created, unlike appSettings
                // and connectionStrings.
                if (nodeGeneral == null)
                {
                    throw new Exception($"Could not find the path /configuration/rosettaSection/general in the Rosetta app configuration file");
                }
                nodeGeneral.AppendChild(node);
            }

            node.SetAttribute("value", value);
            xmlDocument.Save(configurationFilePath);
        }

        /// <summary>
        /// Change dns value in app.config
        /// </summary>
        /// <param name="doc">xml file information</param>
        /// <param name="configurationFilePath">configuration file path</param>
        /// <param name="environmentIdentity">environment identifier</param>
        public void UpdateDnsConfigurationFile(XDocument doc, string configurationFilePath, string environmentIdentity)
        {
            //argument validation
            Check.Argument.IsNotNull(doc, nameof(doc));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            // The list is built once so both passes below see the same element set.
            var children = doc.Descendants().ToList();
            //replace all dns value to with environment identifier
            foreach (var elem in children.Where(x => x.Name == "dns"))
            {
                // environmentIdentity is unchecked. A null value removes the value attribute from
                // every dns element.
                elem.SetAttributeValue("value", environmentIdentity);
            }

            //change dns value of UserRegistrationService 
            foreach (var userNames in children.Where(x => x.Name == "service")
                .Where(a => (string)a.Attribute("name") == "GalraNo.Api.Nexus.PLSR.ClientSideWCF.UserRegistrationService"))
            {
                // This runs after the global pass, so dns entries under UserRegistrationService
                // end up as localhost, overriding environmentIdentity.
                foreach (var elem in userNames.Descendants().Where(x => x.Name == "dns"))
                {
                    elem.SetAttributeValue("value", "localhost");
                }
            }

            doc.Save(configurationFilePath);
        }

        /// <summary>
        /// Change Base Address with initialized parameters
        /// </summary>
        /// <param name="doc">xml file information</param>
        /// <param name="configurationFilePath">configuration file path</param>
        /// <param name="version">version</param>
        /// <param name="setting">Database Connection Components</param>
        public void UpdateBaseAddress(XDocument doc, string configurationFilePath, string version, DatabaseConnectionComponents setting)
        {
            Check.Argument.IsNotNull(doc, nameof(doc));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));
            Check.Argument.IsNotNullOrWhiteSpace(version, nameof(version));
            Check.Argument.IsNotNull(setting, nameof(setting));

            //Change Base Address
            foreach (var baseAddresses in doc.Descendants().Where(x => x.Name == "baseAddresses").Descendants())
            {
                baseAddresses.SetAttributeValue("baseAddress", "http://" + Environment.MachineName + "/" + setting.LicensedServerNameEscaped + "." + setting.Database + "/GalraNo.Api.Nexus.PLSR/" + version + "/UserRegistrationService");
            }

            doc.Save(configurationFilePath);
        }

        /// <summary>
        /// Change End Point Address with initialized parameters
        /// </summary>
        /// <param name="doc">xml file information</param>
        /// <param name="configurationFilePath">configuration file path</param>
        /// <param name="plsrHostServicesUrl">PLSR HostServices Url</param>
        public void UpdateEndPointAddress(XDocument doc, string configurationFilePath, string plsrHostServicesUrl)
        {
            Check.Argument.IsNotNull(doc, nameof(doc));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            //Change PLSR host Address
            foreach (var endPoints in doc.Descendants().Where(x => x.Name == "endpoint")
               .Where(a => (string)a.Attribute("name") == "MixedModeBinding"))
            {
                // Only endpoints named MixedModeBinding change. A null plsrHostServicesUrl removes
                // their address attribute.
                endPoints.SetAttributeValue("address", plsrHostServicesUrl);
            }

            doc.Save(configurationFilePath);
        }

        /// <summary>
        /// Fetch port number from configuration file
        /// </summary>
        /// <param name="configurationFilePath"></param>
        /// <returns></returns>
        public int? GetPortNumber(string configurationFilePath)
        {
            //argument validation
            Check.Argument.IsNotNull(configurationFilePath, nameof(configurationFilePath));

            // A missing file throws from SetUpXmlDocument rather than returning null.
            var doc = SetUpXmlDocument(configurationFilePath);
            if(doc.SelectSingleNode("configuration/appSettings") == null)
            {
                _logger.Error("The node 'Appsettings' was not found in the configuration file");
                return null;
            }
            // A missing ApiListenPort key passes null to TryParse, which fails, so absent and
            // non-numeric values both return null. Example: "8080" returns 8080.
            if (Int32.TryParse((doc.SelectSingleNode("/configuration/appSettings/add[@key='ApiListenPort']") as XmlElement)?.GetAttribute("value"), out var portNumber))
            {
                return portNumber;
            }

            _logger.Error("Port number was not in the form of a valid int");
            return null;
        }

        /// <summary>
        /// Add the config XML element if it does not exist
        /// </summary>
        /// <param name="doc">xml file information</param>
        /// <param name="parentPath">Parent Path</param>
        /// <param name="elementName">Element Name</param>
        /// <param name="configurationFilePath">configuration file path</param>
        private static bool AddElementIfNotExists(XmlDocument doc, string parentPath, string elementName, string configurationFilePath)
        {
            //argument validation
            Check.Argument.IsNotNull(doc, nameof(doc));
            Check.Argument.IsNotNullOrWhiteSpace(parentPath, nameof(parentPath));
            Check.Argument.IsNotNullOrWhiteSpace(elementName, nameof(elementName));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            // If the element already exists, the method returns at once and the file is not saved.
            var node = doc.SelectSingleNode($"{parentPath}/{elementName}");

            //no change as element already exists
            if (node != null)
            {
                return true;
            }

            //get parent node
            var parentNode = doc.SelectSingleNode(parentPath);

            if (parentNode == null)
            {
                // Without the parent nothing is created or saved, and callers report false.
                return false;
            }

            //create missing node and update config.
            node = doc.CreateElement(elementName);
            parentNode.AppendChild(node);
            // Saved at once, so the file keeps the new empty section even if the caller's later
            // update throws.
            doc.Save(configurationFilePath);
            return true;
        }

    }
}
