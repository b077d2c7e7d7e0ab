/*
 * Builds a SQL Server connection string for the instance named by the volatile cache. It reads two
 * boolean flags from app settings and looks up that instance's database settings. It takes the
 * password from the cache, keyed by those settings, and writes it into the string as '#' followed
 * by its encrypted form.
 */
using Microsoft.Data.SqlClient;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using System;
using System.Configuration;

namespace GalraNo.Api.Nexus.ServiceManager.Engine;

public class DatabaseConnectionStringEngine : IDatabaseConnectionStringEngine
{
    private readonly IVolatileCache _cache;
    private readonly ISecureStringEncryptionProvider _secureStringEncryptionProvider;
    private readonly ISettingsFactory _settingsFactory;

    public DatabaseConnectionStringEngine(
        IVolatileCache cache,
        ISettingsFactory settingsFactory,
        ISecureStringEncryptionProvider encryptionProvider)
    {
        _cache = cache;
        _settingsFactory = settingsFactory;
        _secureStringEncryptionProvider = encryptionProvider;
    }

    public string CreateDatabaseConnectionString(string applicationName = "GalraNo API Suite Manager")
    {
        // TryParse yields false when a setting is missing or not a boolean, so encryption and
        // certificate trust both default to off.
        _ = bool.TryParse(ConfigurationManager.AppSettings["EncryptDatabaseCommunication"], out var encryptDatabaseCommunication);
        _ = bool.TryParse(ConfigurationManager.AppSettings["TrustDatabaseServerCertificate"], out var trustDatabaseServerCertificate);

        var instanceName = _cache.InstanceName;

        IApiDatabase dbSettings = _settingsFactory
            .GetOrCreateSetting<IApiDatabase>(instanceName);

        // Only the copy is made read-only and is disposed when the method ends. The cached
        // SecureString is left as it is.
        using var password = _cache.Get<System.Security.SecureString>(dbSettings).Copy();
        password.MakeReadOnly();
        // The '#' prefix marks the value as encrypted, the same marker OdbcConnectionBuilder
        // strips before decrypting.
        var encryptedPassword = "#" + _secureStringEncryptionProvider.GetEncryptedData(password);
        // The bool converts to an encrypt option: false becomes Optional and true becomes
        // Mandatory. ConnectTimeout is in seconds.
        var connectionString = new SqlConnectionStringBuilder
        {
            DataSource = dbSettings.ServerName,
            InitialCatalog = dbSettings.Database,
            ApplicationName = applicationName + " - " + instanceName,
            ConnectTimeout = 6,
            UserID = dbSettings.UserName,
            Password = encryptedPassword,
            Encrypt = (SqlConnectionEncryptOption) encryptDatabaseCommunication,
            TrustServerCertificate = trustDatabaseServerCertificate

        };

        // The builder writes the key with spaces, for example "Trust Server Certificate=True". The
        // Replace turns it into "TrustServerCertificate=True".
        return connectionString.ConnectionString.Replace("Trust Server Certificate", "TrustServerCertificate");
    }
}
