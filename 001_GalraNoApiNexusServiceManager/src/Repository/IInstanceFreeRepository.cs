/*
 * Offers the site id, GCN, configuration option write and connection check, each driven by a full
 * connection string, so callers must build the connection themselves.
 */
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Repository
{
    public interface IInstanceFreeRepository
    {
        string GetSiteId(string connectionString);
        int GetGcn(string connectionString);
        void AddOrUpdateDatabaseConfigurationOption(string connectionString, ConfigurationOption configurationOption);
        bool CheckConnection(string connectionString);
    }
}
