/*
 * Base class for an installable service: subclasses supply names, file names and the pieces used
 * to find the database connection string, while most install and uninstall hooks do nothing or
 * return empty values by default. The XML helpers load the configuration file, make sure a
 * connectionStrings element exists under configuration, then read or write the connection string
 * on an add element. GetConnectionString and UpdateConnectionStringConfigurationFile both call
 * SetUpXmlDocument and then AddElementIfNotExists, so each call reloads the file from disk and may
 * write it back.
 */
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Validation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    public abstract class GalraNoService : IGalraNoService
    {
        /// <summary>
        /// Returns the same value as GatewayProductName, so a subclass sets both through that one
        /// override.
        /// </summary>
        public string ServiceName => GatewayProductName;
        public string LogFolderName => "Logs";
        public virtual string ManagementApiUrlKey => "MgmtApiUrl";
        public virtual bool IsLegacyService => false;

        public abstract ServiceType ServiceType { get; }
        public abstract string GatewayProductName { get; }
        public abstract bool IsTopShelf { get; }
        public abstract string ConfigurationFileName { get; }
        public abstract string ExecutableName { get; }
        public abstract string ProcessName { get; }

        public virtual void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings,
            ProductVersionResponse productResponse, string configurationFilePath, string serviceName, string siteId)
        {
        }

        public virtual void WriteToConfigurationFileAfterInstall(DatabaseConnectionComponents databaseSettings, string configurationFilePath,
            string siteId)
        {
        }

        public virtual void UpdateDatabaseOnInstall(InstallStepsContext installStepsContext)
        {
        }

        public virtual void UpdateDatabaseOnUninstall(InstallStepsContext installStepsContext)
        {
        }

        /// <summary>
        /// Defaults to null rather than an empty list, so a caller reading it sees null unless a
        /// subclass overrides it.
        /// </summary>
        public virtual List<System.Version> IncompatibleVersions => null;

        public virtual void WaitForServicesToInstall(CancellationToken cancellationToken, List<IGalraNoService> galraNoServices,
            string licensedServerNameEscaped, string databaseName, string siteId)
        {
        }

        public virtual void WaitForServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped,
            string databaseName, string siteId)
        {
        }

        public virtual string BuildUninstallArguments(DatabaseConnectionComponents requestDatabaseSettings, string basePath)
        {
            // An empty string means no extra uninstall arguments unless a subclass overrides this.
            return "";
        }

        public virtual void ConfigureExternalProcessAfterUninstall()
        {
        }

        public virtual string GetConfigurationFilePath(string servicePath)
        {
            return Path.Combine(servicePath, ConfigurationFileName);
        }

        /// <summary>
        /// Retrieve the value of connection string from a configuration file.
        /// This method needs to be inherit by inherited class if it is different from NexusWebService.
        /// </summary>
        /// <param name="configurationFilePath">configuration file path</param>
        public virtual string GetConnectionString(string configurationFilePath)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            var xmlDocument = SetUpXmlDocument(configurationFilePath);

            // Even this read path can change the file: if configuration exists but has no
            // connectionStrings child, that child is added and the file is saved before the
            // lookup. An empty string comes back only when there is no /configuration root.
            if (!AddElementIfNotExists(xmlDocument, "/configuration", "connectionStrings", configurationFilePath))
            {
                return string.Empty;
            }

            // The query is built from the subclass's properties; for example, tree
            // "connectionStrings", key "name" and value "Db" give
            // /configuration/connectionStrings/add[@name='Db'], and only the first match is used.
            var connectionString = xmlDocument.SelectSingleNode("/configuration/" + ConnectionStringTree + "/add[@" +
                                                                 DatabaseConnectionStringKey + "='" +
                                                                 DatabaseConnectionStringValue + "']");

            // Gives "" when no node matched or the node is not an element; XmlElement.GetAttribute
            // also gives an empty string when the attribute is missing.
            return (connectionString as XmlElement)?.GetAttribute(ConnectionStringAttribute) ?? ("");
        }

        public virtual XmlDocument SetUpXmlDocument(string configurationFilePath)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            // A missing file raises a plain Exception, not FileNotFoundException.
            if (!File.Exists(configurationFilePath))
            {
                throw new Exception("Configuration File Doesn't Exist.");
            }

            var xmlDocument = new XmlDocument();
            // The stream is opened read-only and is closed when the using block ends, even though
            // the return is inside it, so a later Save to the same path is not blocked by this
            // handle.
            using (var fStream = File.Open(configurationFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                xmlDocument.Load(fStream);
                return xmlDocument;
            }
        }

        /// <summary>
        /// Returns true when the element already exists or was just appended, and false only when
        /// parentPath matches nothing. Appending saves the whole document to configurationFilePath
        /// at once.
        /// </summary>
        private static bool AddElementIfNotExists(XmlDocument doc, string parentPath, string elementName, string configurationFilePath)
        {
            Check.Argument.IsNotNull(doc, nameof(doc));
            Check.Argument.IsNotNullOrWhiteSpace(parentPath, nameof(parentPath));
            Check.Argument.IsNotNullOrWhiteSpace(elementName, nameof(elementName));
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));

            var element = doc.SelectSingleNode(parentPath + "/" + elementName);

            if (element != null)
            {
                return true;
            }

            var parentNode = doc.SelectSingleNode(parentPath);

            if (parentNode == null)
            {
                return false;
            }

            element = doc.CreateElement(elementName);
            parentNode.AppendChild(element);

            doc.Save(configurationFilePath);
            return true;
        }

        /// <summary>
        /// Null means this service reports no port unless a subclass overrides this.
        /// </summary>
        public virtual int? GetPortNumber(string servicePath)
        {
            return null;
        }

        public virtual bool UpdateConnectionStringConfigurationFile(string connectionString, string configurationFilePath)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));
            Check.Argument.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));

            var xmlDocument = SetUpXmlDocument(configurationFilePath);

            if (!AddElementIfNotExists(xmlDocument, "/configuration", "connectionStrings", configurationFilePath))
            {
                return false;
            }

            // Unlike GetConnectionString, this lookup hard-codes the connectionStrings path and
            // the name attribute, so only DatabaseConnectionStringValue comes from the subclass.
            var element = xmlDocument.SelectSingleNode("/configuration/connectionStrings/add[@name='" +
                                                        DatabaseConnectionStringValue + "']") as XmlElement;

            if (element == null)
            {
                // The node is found here because AddElementIfNotExists has just returned true,
                // meaning it existed or was appended to this same in-memory document.
                var connectionsNode =
                    (XmlElement)xmlDocument.SelectSingleNode("/configuration/connectionStrings");

                element = xmlDocument.CreateElement("add");
                element.SetAttribute("name", DatabaseConnectionStringValue);
                connectionsNode.AppendChild(element);
            }

            // Sets a new element's attribute or overwrites an existing one's.
            element.SetAttribute("connectionString", connectionString);

            // Writes the whole document back, including any connectionStrings element added
            // earlier in this call.
            xmlDocument.Save(configurationFilePath);

            return true;
        }

        public virtual string BuildArguments(DatabaseConnectionComponents setting, ProductVersionResponse mgmtApiResponse,
            IDomainAccountCredentials serviceAccount, string servicePath)
        {
            return "";
        }
        public abstract bool CheckConnection(string connectionString);

        public abstract string ConnectionStringTree { get; }
        public abstract string DatabaseConnectionStringKey { get; }
        public abstract string DatabaseConnectionStringValue { get; }
        public abstract string ConnectionStringAttribute { get; }
        public abstract string ProductName { get; }
    }
}
