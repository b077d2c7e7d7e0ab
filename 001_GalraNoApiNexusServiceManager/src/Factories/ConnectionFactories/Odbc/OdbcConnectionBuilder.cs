/*
 * Turns an ODBC connection string into an OdbcConnection with usable credentials. When PWD begins
 * with '#', the rest is decrypted through the encryption provider. UID always passes through the
 * config manager's decryption. The rewritten builder then supplies the string for a new, unopened
 * connection.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Security;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Common.Configuration;

namespace GalraNo.Api.Nexus.ServiceManager.Factories.ConnectionFactories.Odbc;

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
    /// <summary>
    /// Returns null when the password could not be decrypted. Otherwise it returns a connection
    /// that is not yet open; DbConnectionFactory opens it.
    /// </summary>
    public DbConnection CreateConnection()
    {
        if (CreateConnectionStringBuilder() is OdbcConnectionStringBuilder csb)
        {
            var conn = new OdbcConnection(csb.ConnectionString);
            _logger.Debug("Opened SQL connection to " + conn.DataSource + "." + conn.Database);
            return conn;
        }

        return null;
    }
    private DbConnectionStringBuilder CreateConnectionStringBuilder()
    {
        var csb = new OdbcConnectionStringBuilder(_connectionString);

        // DbConnectionFactory calls this only after checking that the string contains UID and PWD.
        var password = csb["PWD"].ToString();
        var user = csb["UID"].ToString();
        // For "PWD=#abc", the text "abc" goes to GetSecureString. A null result aborts the build,
        // and CreateConnection then returns null.
        if (password.StartsWith("#"))
        {
            _logger.Debug("Password is found to be encrypted");
            var encrypted = password.Substring(1, password.Length - 1);
            using var secureSourcePassword = _encryptionProvider.GetSecureString(encrypted);
            if (secureSourcePassword == null)
                return null;
            password = _encryptionProvider.ConvertToUnsecureString(secureSourcePassword);
        }

        // The user value is decrypted whether or not it carries any marker.
        user = _configManager.DecryptConnectionStringValue(user);

        csb["PWD"] = password;
        csb["UID"] = user;

        return csb;
    }
}
