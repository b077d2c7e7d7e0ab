/*
 * Opens a database connection from a connection string, choosing between two paths. Strings that
 * look like ODBC DSN strings are rebuilt by OdbcConnectionBuilder, with their credentials
 * decrypted, and opened here. All other strings are split into server, user, password and database
 * parts and opened through the injected IDatabase. Either way the caller receives an open
 * connection it must dispose.
 */
using System;
using System.Data.Common;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Factories.ConnectionFactories.Odbc;
using GalraNo.Api.Common.Configuration;

namespace GalraNo.Api.Nexus.ServiceManager.Factories.ConnectionFactories;

public class DbConnectionFactory : IDbConnectionFactory
{
    private readonly ILogger _logger;
    private readonly ISecureStringEncryptionProvider _secureStringEncryptionProvider;
    private readonly IDatabaseConnectionConfigManager _databaseConnectionConfigManager;
    private readonly IDatabase _database;
    private readonly IConfigurationUtils _utils;

    public DbConnectionFactory(ILogger logger, ISecureStringEncryptionProvider encryptionProvider,
        IDatabaseConnectionConfigManager databaseConnectionConfigManager, IDatabase database, IConfigurationUtils utils)
    {
        _logger = logger;
        _secureStringEncryptionProvider = encryptionProvider;
        _databaseConnectionConfigManager = databaseConnectionConfigManager;
        _database = database;
        _utils = utils;
    }

    /// <summary>
    /// The path is chosen by case-sensitive substring tests. "DSN=x;UID=u;PWD=#p" takes the ODBC
    /// path. "Data Source=s;User ID=u;Password=p" lacks UID, PWD and DSN, so it takes the IDatabase
    /// path.
    /// </summary>
    public DbConnection OpenConnection(string connectionString)
    {
        if (connectionString.Contains("UID") && connectionString.Contains("PWD") && connectionString.Contains("DSN"))
        {
            // CreateConnection returns null when the encrypted password cannot be decrypted; a
            // connection that fails to open is disposed.
            DbConnection connection = new OdbcConnectionBuilder(connectionString, _logger, _secureStringEncryptionProvider, _databaseConnectionConfigManager).CreateConnection()
                ?? throw new InvalidOperationException("The encrypted password in the ODBC connection string could not be decrypted.");
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            // Ownership of the opened connection passes to the caller.
            return connection;
        }

        // The parsed components are disposed once OpenConnection returns. The password is handed
        // over as a SecureString.
        using var databaseConnectionComponents = _utils.GetDatabaseConnectionComponents(connectionString);
        return _database.OpenConnection(databaseConnectionComponents.ServerName, databaseConnectionComponents.UserId, databaseConnectionComponents.Password.ToSecureString(), databaseConnectionComponents.Database);
    }
}
