/*
 * Chooses between the ODBC and SQL Server connection builders for a connection string and returns
 * the builder's unopened connection. That connection is null when an encrypted password cannot be
 * resolved.
 */
using System.Data.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.Factories.ConnectionFactories.Odbc;
using GalraNo.Api.Nexus.Common.Factories.ConnectionFactories.Sql;

namespace GalraNo.Api.Nexus.Common.Factories.ConnectionFactories
{
  public class DbConnectionFactory : IDbConnectionFactory
  {
    private readonly ILogger _logger;
    private readonly ISecureStringEncryptionProvider _secureStringEncryptionProvider;
    private readonly IDatabaseConnectionConfigManager _databaseConnectionConfigManager;

    public DbConnectionFactory(ILogger logger, ISecureStringEncryptionProvider encryptionProvider, IDatabaseConnectionConfigManager databaseConnectionConfigManager)
    {
      _logger = logger;
      _secureStringEncryptionProvider = encryptionProvider;
      _databaseConnectionConfigManager = databaseConnectionConfigManager;
    }

    public DbConnection Create(string connectionString)
    {
      // The two-argument string.Contains is ordinal and case-sensitive, so only uppercase UID, PWD
      // and DSN select ODBC. "DSN=X;UID=a;PWD=b" goes to ODBC, while "dsn=X;uid=a;pwd=b", or any
      // string lacking one of the three, goes to the SQL builder.
      if (connectionString.Contains("UID") && connectionString.Contains("PWD") && connectionString.Contains("DSN"))
      {
        return new OdbcConnectionBuilder(connectionString, _logger, _secureStringEncryptionProvider, _databaseConnectionConfigManager).CreateConnection();
      }
      else
      {
        return new SqlConnectionBuilder(connectionString, _logger, _secureStringEncryptionProvider, _databaseConnectionConfigManager).CreateConnection();
      }
    }
  }
}
