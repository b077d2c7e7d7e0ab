/*
 * Builds an ODBC connection from a connection string whose password may be stored encrypted. A
 * leading # marks the rest of PWD as cipher text, which the encryption provider turns back into
 * plain text. UID is always passed through the config manager's decryption, and both values are
 * written back before the connection is created.
 */
using System.Data.Common;
using System.Data.Odbc;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.Extensions;

namespace GalraNo.Api.Nexus.Common.Factories.ConnectionFactories.Odbc
{
  public class OdbcConnectionBuilder
  {
    private readonly string _connectionString;
    private readonly ILogger _logger;
    private readonly ISecureStringEncryptionProvider _encryptionProvider;
    private readonly IDatabaseConnectionConfigManager _configManager;

    public OdbcConnectionBuilder(string connectionString, ILogger logger, ISecureStringEncryptionProvider encryptionProvider, IDatabaseConnectionConfigManager configManager)
    {
      _connectionString = connectionString;
      _logger = logger;
      _encryptionProvider = encryptionProvider;
      _configManager = configManager;
    }

    public DbConnection CreateConnection()
    {
      // The type pattern also rejects a null builder, which is returned when the encrypted
      // password cannot be resolved, so the caller receives null instead of a connection.
      if (CreateConnectionStringBuilder() is OdbcConnectionStringBuilder connectionStringBuilder)
      {
        // The connection is only constructed here; nothing opens it.
        var connection = new OdbcConnection(connectionStringBuilder.ConnectionString);
        _logger.Debug("Opened SQL connection to " + connection.DataSource + "." + connection.Database);
        return connection;
      }
      return null;
    }

    private DbConnectionStringBuilder CreateConnectionStringBuilder()
    {
      var connectionStringBuilder = new OdbcConnectionStringBuilder(_connectionString);
      var pass = connectionStringBuilder["PWD"].ToString();
      var uid = connectionStringBuilder["UID"].ToString();
      if (pass.StartsWith("#")) //encrypted password
      {
        _logger.Debug("Password is found to be encrypted");
        // Drops the leading #: "#AbC9" yields "AbC9", and a lone "#" yields an empty string for
        // the provider.
        var encryptedPassword = pass.Substring(1, pass.Length - 1);
        var secureString = _encryptionProvider.GetSecureString(encryptedPassword);
        if (secureString == null)
        {
          return null;
        }

        pass = _encryptionProvider.ConvertToUnsecureString(secureString);
      }

      // UID goes through decryption whether or not the password was marked encrypted.
      uid = _configManager.DecryptConnectionStringValue(uid);
      connectionStringBuilder["PWD"] = pass;
      connectionStringBuilder["UID"] = uid;

      return connectionStringBuilder;
    }
  }
}
