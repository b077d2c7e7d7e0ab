/*
 * Looks up facts about a SQL Server database over a new connection on each call: the server name
 * that clients should use to reach it, a configured site id, and whether Service Broker is on. The
 * first two methods build a SQL-authentication connection string from four required arguments and
 * run one scalar query each. The third keeps the credentials out of the connection string and
 * passes them through SqlCredential instead. No state is kept between calls, and each connection
 * and command is disposed when its method returns or throws.
 */
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Validation;
using System;
using System.Data.SqlClient;
using System.Security;

namespace GalraNo.Api.Nexus.Common.DataAccess
{
    public class ConfigurationUtilsDataAccess : IConfigurationUtilsDataAccess
    {
        public string DetermineServerName(string serverName, string database, string userName, string password)
        {
            // All four values must be non-blank before any connection is tried, so a missing
            // argument fails here rather than later as a login error.
            Check.Argument.IsNotNullOrWhiteSpace(serverName, nameof(serverName));
            Check.Argument.IsNotNullOrWhiteSpace(database, nameof(database));
            Check.Argument.IsNotNullOrWhiteSpace(userName, nameof(userName));
            Check.Argument.IsNotNullOrWhiteSpace(password, nameof(password));

            SqlConnectionStringBuilder sqlConnectionString = new SqlConnectionStringBuilder();
            sqlConnectionString.DataSource = serverName;
            sqlConnectionString.InitialCatalog = database;
            sqlConnectionString.UserID = userName;
            sqlConnectionString.Password = password;

            // When Always On availability groups are enabled, the query prefers the listener DNS
            // name of a group that holds the database. If there is no such listener, ISNULL falls
            // back to @@SERVERNAME, which is also the answer when the feature is off. TOP 1 has no
            // ORDER BY, so when there are several listeners any one of them may be returned.
            var sql = 
@"IF SERVERPROPERTY ('IsHadrEnabled') = 1 
            BEGIN
                SELECT ISNULL(
	             (SELECT TOP 1 agl.dns_name
	             FROM sys.availability_group_listeners agl 
                 INNER JOIN sys.availability_databases_cluster adc 
                 ON adc.group_id = agl.group_id
                 WHERE adc.database_name = @database), @@SERVERNAME)
            END
            ELSE
            BEGIN
                SELECT @@SERVERNAME
            END";

            using (var conn = new SqlConnection(sqlConnectionString.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(sql, conn))
                {
                    // The database name is sent as a parameter rather than spliced into the SQL
                    // text.
                    cmd.Parameters.AddWithValue("@database", database);
                    var serverNameResult = cmd.ExecuteScalar();

                    // A null, DBNull or blank result all mean there is no usable name, so the
                    // caller gets an exception instead of an empty string.
                    if (serverNameResult == null || serverNameResult == DBNull.Value ||
                        string.IsNullOrWhiteSpace(serverNameResult.ToString()))
                    {
                        throw new Exception(
                            "Cannot Determine ServerName. Please check the database for @@SERVERNAME or the availability group listener dns_name property");
                    }

                    return serverNameResult.ToString();
                }
            }
        }

        /// <summary>
        /// Grab Site Id from configuration options table by using db connection string(Server, database, credentials)
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="database"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string GetSiteId(string serverName, string database, string userName, string password)
        {
            Check.Argument.IsNotNullOrWhiteSpace(serverName, nameof(serverName));
            Check.Argument.IsNotNullOrWhiteSpace(database, nameof(database));
            Check.Argument.IsNotNullOrWhiteSpace(userName, nameof(userName));
            Check.Argument.IsNotNullOrWhiteSpace(password, nameof(password));

            var sqlConnectionString = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = database,
                UserID = userName,
                Password = password
            };

            using (var sqlConnection = new SqlConnection(sqlConnectionString.ConnectionString))
            {
                sqlConnection.Open();
                using (var sqlCommand =
                    new SqlCommand("select option_value from configuration_options where instance_name = 'NexusPLSR' and key_name = 'SiteId' and app_name = 'API'",
                        sqlConnection))
                {
                    // ExecuteScalar yields the first column of the first row, or null when no row
                    // matches the fixed app, instance and key. If several rows match, there is no
                    // ORDER BY, so which one is returned is not defined.
                    var siteIdResult = sqlCommand.ExecuteScalar();

                    if (siteIdResult != null)
                    {
                        return siteIdResult.ToString();
                    }

                    throw new Exception("Cannot Determine SiteId.");
                }
            }
        }

        public bool CheckIfServiceBrokerIsEnabled(DatabaseConnectionComponents databaseSettings)
        {
            // SqlCredential accepts only a read-only SecureString, so the password is converted
            // and frozen before it is used.
            var password = databaseSettings.Password.ToSecureString();
            password.MakeReadOnly();

            // The connection string carries no UserID or Password, because SqlConnection refuses a
            // Credential when the string already names SQL credentials.
            var connectionString = new SqlConnectionStringBuilder
            {
                DataSource = databaseSettings.ServerName,
                InitialCatalog = databaseSettings.Database
            };

           var sqlConnection = new SqlConnection(connectionString.ConnectionString);

            using (sqlConnection)
            {
                sqlConnection.Credential = new SqlCredential(databaseSettings.UserId, password);
                sqlConnection.Open();
                using (var sqlCommand =
                    new SqlCommand("SELECT is_broker_enabled FROM sys.databases WHERE name = @database",
                        sqlConnection))
                {
                    sqlCommand.Parameters.AddWithValue("@database", (object)databaseSettings.Database ?? DBNull.Value);
                    var serviceBrokerResult = sqlCommand.ExecuteScalar();

                    // is_broker_enabled is a bit column and comes back as a bool; a DBNull value
                    // is reported as false.
                    if (serviceBrokerResult != DBNull.Value)
                    {
                        return (bool) serviceBrokerResult;
                    }

                    return false;
                }
            }
        }
    }
}
