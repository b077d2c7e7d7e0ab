/*
 * Configuration-time database checks: resolving the server name and site id from connection
 * details, and whether Service Broker is enabled.
 */
using GalraNo.Api.Nexus.Common.Utils;

namespace GalraNo.Api.Nexus.Common.DataAccess
{
    public interface IConfigurationUtilsDataAccess
    {
        string DetermineServerName(string serverName, string database, string userName, string password);
        string GetSiteId(string serverName, string database, string userName, string password);
        bool CheckIfServiceBrokerIsEnabled(DatabaseConnectionComponents databaseSettings);
    }
}
