using System.Data.SqlClient;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Nexus.Common.DataAccess;

namespace GalraNo.Api.Nexus.Common.Utils
{
    /// <summary>
    /// Splits a connection string such as the "Main" one into its parts. "#" values are decrypted as
    /// DatabaseConnectionConfigManager does (user with the user key, password with the password
    /// key); ConnectionString keeps the string as given. The licensed server name is the one the
    /// database reports, with "\" and "/" made dots as in the instance names.
    /// </summary>
    public class ConfigurationUtils : IConfigurationUtils
    {
        private readonly IDatabaseConnectionConfigManager _databaseConnectionConfigManager;
        private readonly IConfigurationUtilsDataAccess _configurationUtilsDataAccess;

        public ConfigurationUtils(IDatabaseConnectionConfigManager databaseConnectionConfigManager, IConfigurationUtilsDataAccess configurationUtilsDataAccess)
        {
            _databaseConnectionConfigManager = databaseConnectionConfigManager;
            _configurationUtilsDataAccess = configurationUtilsDataAccess;
        }

        public DatabaseConnectionComponents GetDatabaseConnectionComponents(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            var userId = _databaseConnectionConfigManager.DecryptConnectionStringValue(builder.UserID, DecryptionKey.UserKey);
            var password = _databaseConnectionConfigManager.DecryptConnectionStringValue(builder.Password, DecryptionKey.PasswordKey);
            var licensedServerName = _configurationUtilsDataAccess.DetermineServerName(builder.DataSource, builder.InitialCatalog, userId, password);

            return new DatabaseConnectionComponents
            {
                ConnectionString = connectionString,
                ServerName = builder.DataSource,
                LicensedServerName = licensedServerName,
                LicensedServerNameEscaped = licensedServerName.Replace('\\', '.').Replace('/', '.'),
                Database = builder.InitialCatalog,
                UserId = userId,
                Password = password
            };
        }
    }
}
