/*
 * Install-time database access: adds, reads and removes configuration options keyed by app,
 * instance and key name. It also reads the auth key, site id and GalraNo version, and checks a
 * connection string.
 */
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.DataAccess
{
    public interface IInstallDataAccess
    {
        void AddOrUpdateDatabaseConfigurationOption(string appName, string instanceName, string keyName, string optionValue);
        ConfigurationOption GetConfigurationOption(string appName, string instanceName, string keyName);
        string GetAuthKey();
        string GetSiteId();
        string GetGalraNoVersion();
        void RemoveConfigurationOption(string appName, string instanceName, string keyName);
        bool CheckConnection(string connectionString);
    }
}
