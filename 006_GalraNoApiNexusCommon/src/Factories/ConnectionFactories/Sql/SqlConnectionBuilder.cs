/*
 * Builds a SQL Server connection whose user name and password travel in a SqlCredential rather
 * than in the connection string. The password comes from the input string and, when it starts with
 * #, is resolved by the encryption provider from the text after the #.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Security;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Cryptography;

namespace GalraNo.Api.Nexus.Common.Factories.ConnectionFactories.Sql
{
  public class SqlConnectionBuilder
  {
    private readonly string _connectionString;
    private readonly ILogger _logger;
    private readonly ISecureStringEncryptionProvider _encryptionProvider;
    private readonly IDatabaseConnectionConfigManager _configManager;

    public SqlConnectionBuilder(string connectionString, ILogger logger, ISecureStringEncryptionProvider encryptionProvider, IDatabaseConnectionConfigManager configManager)
    {
      _connectionString = connectionString;
      _logger = logger;
      _encryptionProvider = encryptionProvider;
      _configManager = configManager;
    }

    public SqlCredential CreateSqlCredential()
    {
      var connectionStringBuilder = new SqlConnectionStringBuilder(_connectionString);
      var pass = connectionStringBuilder.Password;
      var uid = connectionStringBuilder.UserID;
      SecureString password;
      if (pass.StartsWith("#")) //encrypted password
      {
        _logger.Debug("Password is found to be encrypted");
        var encryptedPassword = pass.Substring(1, pass.Length - 1);
        password = _encryptionProvider.GetSecureString(encryptedPassword);
        if (password == null)
        {
          return null;
        }
      }
      else
      {
        password = new SecureString();
        foreach (char c in pass)
        {
          password.AppendChar(c);
        }
      }
      // The user ID always goes through the config manager's decryption, as in the ODBC builder.
      uid = _configManager.DecryptConnectionStringValue(uid);

      // SqlCredential requires a read-only SecureString and throws ArgumentException otherwise, so
      // this must come before its constructor.
      password.MakeReadOnly();
      return new SqlCredential(uid, password);
    }

    public DbConnection CreateConnection()
    {
      var connectionStringBuilder = new SqlConnectionStringBuilder(_connectionString);
      // A null credential means the encrypted password could not be resolved; null is then passed
      // back to DbConnectionFactory.
      var sqlCredential = CreateSqlCredential();
      if (sqlCredential == null)
      {
        return null;
      }

      // Only DataSource and InitialCatalog are copied into the new string, because SqlConnection
      // rejects a Credential alongside a user ID or password in the string. Any other keywords in
      // the input are not applied.
      var connection = new SqlConnection($"Server={connectionStringBuilder.DataSource};Initial Catalog={connectionStringBuilder.InitialCatalog};")
      {
        Credential = sqlCredential
      };
      _logger.Debug("Opened SQL connection to " + connection.DataSource + "." + connection.Database);
      return connection;
    }
  }
}
