/*
 * Runs single-statement SQL Server commands that test connectivity, check which tables a database
 * holds, read version and configuration values, list usable databases and write one system
 * setting. Each public method asks the injected IDatabase for an open SqlConnection using the
 * caller's server, user and SecureString password. It then passes that connection to
 * LogSqlConnection, runs one command and disposes the command and connection before returning. No
 * connection or command outlives a call, so the methods can be called in any order and share only
 * the logger and database fields. The validity checks and the site ID and auth key reads catch
 * every exception, log it and return false or null. The other methods, apart from per-row errors
 * in DisplayDatabases, let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security;
using Microsoft.Data.SqlClient;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.ServiceManager.Common;

// ReSharper disable CommentTypo

// ReSharper disable IdentifierTypo

namespace GalraNo.Api.Nexus.ServiceManager.Repository
{
    public class DatabaseRepository : IDatabaseRepository
    {
        /// <summary>
        /// Receives debug text for each executed statement and the exceptions swallowed by the
        /// check and lookup methods.
        /// </summary>
        private readonly ILogger m_Logger;
        /// <summary>
        /// Source of every connection used here; each call gets a new one that the calling method
        /// disposes.
        /// </summary>
        private readonly IDatabase m_Database;

        /// <summary>
        ///     Constructor that sets the needed params.
        /// </summary>
        /// <param name="logger">An object that reads and writes the logs.</param>
        public DatabaseRepository(ILogger logger, IDatabase database)
        {
            // Neither argument is checked for null, so a missing dependency surfaces as a
            // NullReferenceException on the first method call.
            m_Logger = logger;
            m_Database = database;
        }

        /// <summary>
        ///     Opens the Sql Connection and executes SELECT 1 to check it.
        /// </summary>
        public object CheckConnection(string serverName, string userName, SecureString password, string databaseName = null)
        {
            using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password, databaseName))
            {
                LogSqlConnection(conn);
                using (var cmd = new SqlCommand("SELECT 1", conn))
                {
                    // ExecuteScalar returns the first column of the first row, here the boxed int
                    // 1; a failed login or query throws to the caller instead of returning a
                    // value.
                    object retVal = cmd.ExecuteScalar();
                    m_Logger.Debug("Executing SQL: SELECT 1");
                    return retVal;
                }
            }
        }

        /// <summary>
        ///     Updates the selected Api Fhir URL
        /// </summary>
        /// <param name="selectedEhrFhirUrl"></param>
        /// <param name="serverName"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="database"></param>
        public void AddEhrFhirUrl(string selectedEhrFhirUrl, string serverName, string userName, SecureString password, string database, string applicationName, int connectTimeout)
        {
            // The lambda sets the application name and the connect timeout (seconds, as
            // SqlConnectionStringBuilder defines it) on the builder that OpenConnection hands
            // over, so only this connection carries those settings.
            using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password, database, builder =>
                   {
                       builder.ApplicationName = applicationName;
                       builder.ConnectTimeout = connectTimeout;
                   }))
            {
                LogSqlConnection(conn);
                using (var cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    // The URL is bound as a parameter rather than spliced into the SQL text, so
                    // quotes inside it cannot change the statement.
                    cmd.Parameters.AddWithValue("@selectedEhrFhirUrl", selectedEhrFhirUrl);
                    // There is no WHERE clause, so every row of sys_info gets the new
                    // api_registration_url; an empty table is left unchanged without any error.
                    cmd.CommandText = $"update sys_info set api_registration_url = @selectedEhrFhirUrl";
                    // An UPDATE has no result set, so ExecuteScalar returns null; the value is
                    // ignored, and the number of changed rows is never reported.
                    cmd.ExecuteScalar();
                    // The logged text shows the value inline for reading; the server received the
                    // parameterised form above.
                    m_Logger.Debug("Executing SQL: " + $"update sys_info set api_registration_url = {selectedEhrFhirUrl}");
                }
            }
        }

        /// <summary>
        ///     This method returns true if it is valid
        ///     this will be done by checking that the sys_info and sig_events tables exist
        /// </summary>
        public bool CheckForValidEhrDatabase(string serverName, string database, string userName, SecureString password)
        {
            // Any failure, including a bad login or an unreachable server, is logged and becomes
            // false, so callers cannot tell an unreachable database from one that lacks the
            // tables.
            try
            {
                using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password, database))
                {
                    LogSqlConnection(conn);
                    // information_schema.tables lists the tables and views of the connected
                    // database across all schemas; when each name appears once, the count is 0, 1
                    // or 2.
                    using (var cmd = new SqlCommand("SELECT COUNT(*)\n                                                     FROM information_schema.tables\n                                                     WHERE (table_name = 'sys_info' OR\n                                                            table_name = 'sig_events')", conn))
                    {
                        object count = cmd.ExecuteScalar();
                        m_Logger.Debug("Executing SQL: "+ "SELECT COUNT(*) FROM information_schema.tables WHERE (table_name = 'sys_info' OR table_name = 'sig_events')");
                        // COUNT without GROUP BY always returns one row, so null would only come
                        // from an empty result; this is a guard.
                        if (count != null)
                        {
                            // The boxed int is turned into text and parsed back; for example, 2
                            // becomes "2" and then 2.
                            if (int.TryParse(count.ToString(), out int countVal))
                            {
                                // True only when both tables are found. One table gives 1 and
                                // false; a name present in a second schema gives 3 and also false.
                                return (countVal == 2);
                            }

                            return false;
                        }

                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        ///     This method returns true if it is valid
        ///     this will be done by checking the BinaryDataDoc table
        /// </summary>
        public bool CheckForValidBlobDatabase(string serverName, string database, string userName, SecureString password)
        {
            try
            {
                using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password, database))
                {
                    LogSqlConnection(conn);
                    // Matches any of six binary-data table names; whether the mixed-case name
                    // matches a stored name depends on the database collation.
                    using (var cmd = new SqlCommand("SELECT COUNT(1)\n                                                     FROM information_schema.tables\n                                                     WHERE table_name in ('binarydatadoc','binarydataemail','binarydataics',\n                                                                          'binarydataimg','binarydatanote','BinaryDataReport')", conn))
                    {
                        object count = cmd.ExecuteScalar();
                        m_Logger.Debug("Executing SQL: SELECT COUNT(1)\n                                                FROM information_schema.tables\n                                                WHERE table_name in ('binarydatadoc','binarydataemail','binarydataics',\n                                                                     'binarydataimg','binarydatanote','BinaryDataReport')");
                        if (count != null)
                        {
                            if (int.TryParse(count.ToString(), out int countVal))
                            {
                                // Unlike the EHR and audit checks, one matching table is enough:
                                // any count above 0 returns true and 0 returns false.
                                return (countVal > 0);
                            }

                            return false;
                        }

                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        ///     This method returns true if it is valid
        ///     this will be done by checking that the event_audit_mstr and event_data_trail tables exist
        /// </summary>
        public bool CheckForValidAuditDatabase(string serverName, string auditDatabaseName, string auditUserName, SecureString auditPassword)
        {
            try
            {
                // Connects with the separate audit login and database passed in, not the
                // credentials used for the EHR check.
                using (SqlConnection conn = m_Database.OpenConnection(serverName, auditUserName, auditPassword, auditDatabaseName))
                {
                    LogSqlConnection(conn);
                    using (var cmd = new SqlCommand("SELECT COUNT(*)\n                                                     FROM information_schema.tables\n                                                     WHERE (table_name = 'event_audit_mstr' OR\n                                                            table_name = 'event_data_trail')", conn))
                    {
                        object count = cmd.ExecuteScalar();
                        m_Logger.Debug(($"Executing SQL:"+"SELECT COUNT(*)\n                                               FROM information_schema.tables\n                                               WHERE (table_name = 'event_audit_mstr' OR"+"\n                                                      table_name = 'event_data_trail')"));
                        if (count != null)
                        {
                            if (int.TryParse(count.ToString(), out int countVal))
                            {
                                // Both audit tables must be present, by the same exact-count rule
                                // as CheckForValidEhrDatabase.
                                return (countVal == 2);
                            }

                            return false;
                        }

                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                return false;
            }
        }
        /// <summary>
        /// Returns the newest version text recorded for product 'PKG'; there is no try block, so
        /// connection or query errors reach the caller.
        /// </summary>
        public string GetDatabaseVersion(string serverIp, string databaseName, string userName, SecureString password)
        {
            using (SqlConnection conn = m_Database.OpenConnection(serverIp, userName, password, databaseName))
            {
                LogSqlConnection(conn);
                // TOP 1 with create_timestamp descending picks the latest row; if two rows share
                // that timestamp, the server chooses between them.
                using (var cmd = new SqlCommand(@"SELECT TOP 1 version FROM version where product_id = 'PKG' order by create_timestamp desc;", conn))
                {
                    object result = cmd.ExecuteScalar();
                    m_Logger.Debug("Executing SQL: SELECT TOP 1 version FROM version where product_id = 'PKG' order by create_timestamp desc;");
                    // No matching row gives null, and a NULL version gives DBNull, whose ToString
                    // is empty, so both cases end as an empty string.
                    return (result?.ToString() ?? string.Empty);
                }
            }
        }

        /// <summary>
        ///     This method displays the databases
        /// </summary>
        public List<string> DisplayDatabases(string serverName, string userName, SecureString password)
        {
            var databases = new List<string>();

            // Opened without a database name, since sys.databases lists databases server-wide
            // whichever database the session starts in.
            using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password))
            {
                using (var cmd = new SqlCommand())
                {
                    // For each database the query returns the name plus five flags: access to the
                    // database, then database-scope SELECT, INSERT, UPDATE and DELETE permission,
                    // each 1 when granted.
                    cmd.CommandText = "select name, HAS_DBACCESS(name), HAS_PERMS_BY_NAME(name, 'DATABASE', 'SELECT'), " +
                                      "HAS_PERMS_BY_NAME(name, 'DATABASE', 'INSERT'), HAS_PERMS_BY_NAME(name, 'DATABASE', 'UPDATE'), " +
                                      "HAS_PERMS_BY_NAME(name, 'DATABASE', 'DELETE') from sys.databases";
                    cmd.Connection = conn;

                    // Declared outside the try so the finally block can tell whether a reader was
                    // ever created.
                    IDataReader reader = null;
                    LogSqlConnection(conn);
                    try
                    {
                        SqlDataReader sqlDataReader = cmd.ExecuteReader();
                        reader = sqlDataReader;
                        using (sqlDataReader)
                        {
                            while (reader.Read())
                            {
                                try
                                {
                                    // A database is listed only when all five flags are 1; for
                                    // example, access 1 and SELECT 1 with DELETE 0 leaves it out.
                                    if (reader.GetInt32(1) == 1 && reader.GetInt32(2) == 1 && reader.GetInt32(3) == 1 &&
                                        reader.GetInt32(4) == 1 && reader.GetInt32(5) == 1)
                                    {
                                        databases.Add(reader.GetString(0));
                                    }
                                }
                                catch (Exception e)
                                {
                                    // HAS_PERMS_BY_NAME can return NULL, which makes GetInt32
                                    // throw; catching here logs the error and skips only that
                                    // database while reading continues.
                                    m_Logger.Error(e);
                                }
                            }
                        }

                        return databases;
                    }
                    finally
                    {
                        // Runs after the list is built or after ExecuteReader or Read throws. The
                        // using block has normally closed the reader already, so the IsClosed
                        // check stops a second Close.
                        conn.Close();
                        if (reader != null && !reader.IsClosed)
                        {
                            reader.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs the server, database and login of an opened connection. The login is read by
        /// parsing the connection string into a builder, and no password field is written.
        /// </summary>
        private void LogSqlConnection(SqlConnection sqlConnection)
        {
            var builder = new SqlConnectionStringBuilder(sqlConnection.ConnectionString);
            m_Logger.Debug($"Opened SQL connection to {sqlConnection.DataSource}.{sqlConnection.Database} by user {builder.UserID}");
        }

        /// <summary>
        /// Returns the site ID from the configuration_options
        /// <param name="serverName">servew name</param>
        /// <param name="database">database name</param>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <returns>site id value</returns>
        /// </summary>
        public string GetSiteId(string serverName, string database, string userName, SecureString password)
        {
            // Errors are logged and turned into null, the same value a missing row produces.
            try
            {
                using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password, database))
                {
                    LogSqlConnection(conn);
                    // Looks up the SiteId key under instance NexusPLSR with no app_name filter; if
                    // several rows match, the first one the server returns wins.
                    using (var cmd = new SqlCommand(@"select option_value from configuration_options where instance_name = 'NexusPLSR' and key_name = 'SiteId'", conn))
                    {
                        // A missing row gives null; a NULL option_value gives DBNull and therefore
                        // an empty string.
                        return cmd.ExecuteScalar()?.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the Auth Key value from the configuration_options
        /// </summary>
        /// <param name="serverName">servew name</param>
        /// <param name="database">database name</param>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <returns>auth key value</returns>
        public string GetAuthKey(string serverName, string database, string userName, SecureString password)
        {
            try
            {
                using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password, database))
                {
                    LogSqlConnection(conn);
                    // Narrowed by app_name, instance_name and key_name together, unlike GetSiteId,
                    // which filters on instance and key only.
                    using (var cmd =
                           new SqlCommand(
                               @"select option_value from configuration_options where app_name = 'API' and instance_name = 'CloudGateway' and key_name = 'AuthKey'",
                               conn))
                    {
                        // As with GetSiteId, a missing row or an error gives null and a NULL value
                        // gives an empty string.
                        return cmd.ExecuteScalar()?.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the install configuration value from the configuration_options
        /// </summary>
        /// <param name="serverName">servew name</param>
        /// <param name="database">database name</param>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <returns>install configuration value</returns>
        public string GetInstallConfiguration(string serverName, string database, string userName, SecureString password)
        {
            // Unlike GetSiteId and GetAuthKey there is no try block, so connection and query
            // errors reach the caller.
            using (SqlConnection conn = m_Database.OpenConnection(serverName, userName, password, database))
            {
                LogSqlConnection(conn);
                using (var cmd =
                       new SqlCommand(
                           @"select option_value from configuration_options where instance_name = 'Nexus' and key_name = 'InstallConfiguration'",
                           conn))
                {
                    // Null when no row matches instance Nexus and key InstallConfiguration; an
                    // empty string when option_value is NULL.
                    return cmd.ExecuteScalar()?.ToString();
                }
            }
        }

    }
}
