/*
 * Reads and edits service configuration files: loads an XmlDocument, updates app settings,
 * connection strings and other keyed values, and reads a port number. Some members take an
 * XmlDocument and others an XDocument, so callers must load the file in the model each member
 * expects; each update also takes the file path.
 */
using System.Xml;
using System.Xml.Linq;
using GalraNo.Api.Nexus.Common.Utils;

namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    public interface IConfigurationFileProvider
    {
        XmlDocument SetUpXmlDocument(string configurationFilePath);
        bool UpdateAppSettingConfigurationFile(XmlDocument doc, string name, string value, string configurationFilePath);
        bool UpdateConnectionStringConfigurationFile(XmlDocument doc, string name, string configurationFilePath, string connectionString);
        void UpdateRosettaGeneralConfiguration(XmlDocument xmlDocument, string key, string value, string configurationFilePath);
        void UpdateDnsConfigurationFile(XDocument doc, string configurationFilePath, string environmentIdentity);
        void UpdateBaseAddress(XDocument doc, string configurationFilePath, string version, DatabaseConnectionComponents setting);
        void UpdateEndPointAddress(XDocument doc, string configurationFilePath, string plsrHostServicesUrl);
        int? GetPortNumber(string configurationFilePath);
    }
}
