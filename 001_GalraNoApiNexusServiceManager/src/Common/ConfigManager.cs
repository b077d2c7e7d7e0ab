using System.Configuration;
using System.Data.Common;
using System.Security;
using Microsoft.Data.SqlClient;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public class ConfigManager : IConfigManager
    {
        /// <summary>
        /// Builds an unopened SQL login connection to the database of the current instance's
        /// settings. The password is the stored one, else the one kept in the cache for that
        /// settings object.
        /// </summary>
        public DbConnection CreateConnection<T>(ILogger logger, ISettingsFactory settings, IVolatileCache cache) where T : IDatabaseSettings
        {
            var setting = settings.GetOrCreateSetting<T>(cache.InstanceName);
            var password = (setting as IApiDatabase)?.Password ?? cache.Get<SecureString>(setting);

            // The same two settings that the other database connections of the program use.
            _ = bool.TryParse(ConfigurationManager.AppSettings["EncryptDatabaseCommunication"], out var encrypt);
            _ = bool.TryParse(ConfigurationManager.AppSettings["TrustDatabaseServerCertificate"], out var trustServerCertificate);

            var builder = new SqlConnectionStringBuilder
            {
                DataSource = setting.ServerName,
                InitialCatalog = setting.Database,
                Encrypt = (SqlConnectionEncryptOption)encrypt,
                TrustServerCertificate = trustServerCertificate
            };
            logger.Debug($"Connecting to database '{setting.Database}' on '{setting.ServerName}' as '{setting.UserName}'.");

            // SqlCredential needs a read-only password; a copy keeps the setting's instance as it is.
            var credentialPassword = password.Copy();
            credentialPassword.MakeReadOnly();

            return new SqlConnection(builder.ConnectionString, new SqlCredential(setting.UserName, credentialPassword));
        }
    }
}
