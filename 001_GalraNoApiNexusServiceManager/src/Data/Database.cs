using System;
using System.Configuration;
using System.Security;
using Microsoft.Data.SqlClient;

namespace GalraNo.Api.Nexus.Common.DataAccess
{
    public class Database : IDatabase
    {
        public SqlConnection OpenConnection(string serverName, string userName, SecureString password, string database = null,
            Action<SqlConnectionStringBuilder> configure = null)
        {
            // The same two settings that DatabaseConnectionStringEngine writes into the services'
            // connection strings; a missing or unparsable setting leaves the flag false.
            _ = bool.TryParse(ConfigurationManager.AppSettings["EncryptDatabaseCommunication"], out var encrypt);
            _ = bool.TryParse(ConfigurationManager.AppSettings["TrustDatabaseServerCertificate"], out var trustServerCertificate);

            var builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                Encrypt = (SqlConnectionEncryptOption)encrypt,
                TrustServerCertificate = trustServerCertificate
            };
            if (!string.IsNullOrWhiteSpace(database))
            {
                builder.InitialCatalog = database;
            }
            configure?.Invoke(builder);

            // SqlCredential needs a read-only password; a copy keeps the caller's instance as it is.
            var credentialPassword = password.Copy();
            credentialPassword.MakeReadOnly();

            var connection = new SqlConnection(builder.ConnectionString, new SqlCredential(userName, credentialPassword));
            connection.Open();
            return connection;
        }
    }
}
