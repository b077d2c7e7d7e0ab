using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.ServiceManager.Common;
using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Factories.ConnectionFactories.Sql
{
    /// <summary>
    /// Builds SQL connections from a connection string whose user name and password may be
    /// encrypted. The credentials travel in a SqlCredential rather than in the connection string
    /// text.
    /// </summary>
    public class SqlConnectionBuilder
    {
        /// <summary>
        /// Connection string being used for building our connection
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Logger for debug messages
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// The encryption provider used to decrypt information
        /// </summary>
        private readonly ISecureStringEncryptionProvider _encryptionProvider;
        /// <summary>
        /// The instance of our connection manager for decrypting config info
        /// </summary>
        private readonly IDatabaseConnectionConfigManager _configManager;

        /// <summary>
        /// Constructor for our connection string
        /// </summary>
        /// <param name="connectionString">The connection string to use.</param>
        /// <param name="logger">The logger we are going to use.</param>
        /// <param name="encryptionProvider">The encryption provider we are going to use</param>
        /// <param name="configManager">The configuration manager used for decrypting</param>
        public SqlConnectionBuilder(string connectionString, ILogger logger,
            ISecureStringEncryptionProvider encryptionProvider,
            IDatabaseConnectionConfigManager configManager)
        {
            _connectionString = connectionString;
            _logger = logger;
            _encryptionProvider = encryptionProvider;
            _configManager = configManager;
        }

        /// <summary>
        /// Creates the SqlCredential from our connection string, decrypting as needed
        /// </summary>
        /// <returns></returns>
        public SqlCredential CreateSqlCredential()
        {
            //create a new sql connection builder and check for the password
            var builder = new SqlConnectionStringBuilder(_connectionString);
            // SqlConnectionStringBuilder returns empty strings, not null, for a missing Password
            // or User ID, so the StartsWith check below cannot hit null.
            var encryptedPassword = builder.Password;
            var encryptedUsername = builder.UserID;

            SecureString password;
            //check if password is encrypted by seeing if it starts with a #, there is currently no other way to check
            if (encryptedPassword.StartsWith("#"))
            {
                _logger.Debug("Password is found to be encrypted");
                //make sure we strip out the # and decrypt the string into a secure string instance
                var stripPassword = encryptedPassword.Substring(1, encryptedPassword.Length - 1);
                // Only the text after the first character is decrypted. For example, "#Abc" passes
                // "Abc" to the provider.
                password = _encryptionProvider.GetSecureString(stripPassword, false);
            }
            else
            {
                //make sure new secure string instance is being built from clear text
                password = new SecureString();
                // A plain-text password is copied into the SecureString one character at a time.
                foreach (var c in encryptedPassword)
                    password.AppendChar(c);
            }

            //sets our user id to the decrypted version
            encryptedUsername = _configManager.DecryptConnectionStringValue(encryptedUsername, DecryptionKey.Default);
            //make sure to mark the password as read only to improve password handling
            password.MakeReadOnly();
            //returns a new sql credential based on our unsecrued password
            return (new SqlCredential(encryptedUsername, password));
        }

        /// <summary>
        /// Creates the connection
        /// </summary>
        /// <returns>A new instance of a db connection</returns>
        public DbConnection CreateConnection()
        {
            // Only DataSource and InitialCatalog carry over to the new connection. Other keywords
            // in the stored string are not used.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this._connectionString);

            var credential = CreateSqlCredential();

            // SqlClient rejects a Credential combined with User ID, Password or Integrated
            // Security in the connection string. That is why the string is rebuilt with the server
            // and catalog only.
            var conn = new SqlConnection(String.Format("Server={0};Initial Catalog={1};", builder.DataSource, builder.InitialCatalog))
            {
                Credential = credential
            };
            // The connection is returned unopened. The caller opens and disposes it.
            _logger.Debug("Opened SQL connection to " + conn.DataSource + "." + conn.Database);
            return conn;
        }
    }
}
