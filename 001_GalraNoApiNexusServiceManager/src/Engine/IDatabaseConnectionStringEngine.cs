/*
 * Builds a database connection string; the application name defaults to "GalraNo API Suite
 * Manager".
 */
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IDatabaseConnectionStringEngine
    {
        string CreateDatabaseConnectionString(string applicationName = "GalraNo API Suite Manager");
    }
}
