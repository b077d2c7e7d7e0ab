/*
 * Reads a named connection string from application configuration and returns it as a
 * DbConnectionStringBuilder. It adds the provider name and decrypts user and password values that
 * start with "#" through the injected IEncryptionProvider. Unless integrated security is on, both
 * credentials must be present after decryption. DecryptConnectionStringValue can also be called
 * alone to decrypt a single value.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Reflection;
using GalraNo.Api.Common.Encryption;

namespace GalraNo.Api.Common.Configuration
{
    public enum DecryptionKey
    {
        UserKey,
        PasswordKey,
        /// <summary>
        /// Default shares UserKey's value, so callers that omit the key decrypt with the user key.
        /// </summary>
        Default = UserKey
    }

    public interface IDatabaseConnectionConfigManager
    {
        DbConnectionStringBuilder ConnectionString(string key);
        string DecryptConnectionStringValue(string value, DecryptionKey decryptionKey = DecryptionKey.Default);
    }

    public class DatabaseConnectionConfigManager : IDatabaseConnectionConfigManager
    {
        private readonly IEncryptionProvider _encryptionProvider;

        public DatabaseConnectionConfigManager(IEncryptionProvider encryptionProvider)
        {
            _encryptionProvider = encryptionProvider;
        }

        /// <summary>
        /// ConnectionString acquires SQL credentials and formats an ADO.Net connection builder instance.
        /// </summary>
        public DbConnectionStringBuilder ConnectionString(string key)
        {
            // When there is no entry assembly, the method returns null before configuration is
            // read.
            if (Assembly.GetEntryAssembly() == null)
                return null;

            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings[key];
            if ((cs == null) || (string.IsNullOrWhiteSpace(cs.ConnectionString)))
                throw new ConfigurationErrorsException("Connection string not found: " + key);

            DbConnectionStringBuilder builder = new DbConnectionStringBuilder {ConnectionString = cs.ConnectionString};
           if ((!string.IsNullOrWhiteSpace(cs.ProviderName)))
                builder.Add("Provider", cs.ProviderName);
            // The short keys UID and PWD are preferred when present, otherwise "User Id" and
            // "Password" are used; the same keys are written back after decryption.
            var sUserKey = (builder.ContainsKey("UID")) ? "UID" : "User Id";
            var sPasswordKey = (builder.ContainsKey("PWD")) ? "PWD" : "Password";
            var username = builder.ContainsKey(sUserKey) ? builder[sUserKey] as string : null;
            var password = builder.ContainsKey(sPasswordKey) ? builder[sPasswordKey] as string : null;
            bool bIsIntegratedSecurity = false;

            if (builder.ContainsKey("Integrated Security"))
            {
                var integratedSecurity = (builder["Integrated Security"] as string ?? string.Empty);
                // Only "true" or "sspi", in any case, count as integrated security; other values
                // such as "yes" do not.
                bIsIntegratedSecurity = (integratedSecurity.Equals("true", StringComparison.OrdinalIgnoreCase)
                    || integratedSecurity.Equals("sspi", StringComparison.OrdinalIgnoreCase));
            }

            username = DecryptConnectionStringValue(username, DecryptionKey.UserKey);
            password = DecryptConnectionStringValue(password, DecryptionKey.PasswordKey);

            if (!bIsIntegratedSecurity)
            {
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                    throw new ConfigurationErrorsException("Credentials missing from connection string.");
            }

            builder[sUserKey] = username;
            builder[sPasswordKey] = password;
            return builder;
        }

        /// <summary>
        /// Returns a value that is assumed to be a # encryption string.
        /// </summary>
        public string DecryptConnectionStringValue(string value, DecryptionKey decryptionKey = DecryptionKey.Default)
        {
            if ((value == null) || !value.StartsWith("#"))
                return value;
            // The leading "#" is stripped and the rest is decrypted as UTF-16 text. A result such
            // as "AES128-pw" loses its seven-character prefix and becomes "pw", while a value
            // without "#" is returned unchanged.
            string encryptedData = value.Substring(1, value.Length - 1);
            var encoding = System.Text.Encoding.Unicode;
            var data = decryptionKey == DecryptionKey.UserKey
                ? _encryptionProvider.DecryptWithUserKeyToString(encryptedData, encoding)
                : _encryptionProvider.DecryptWithPasswordKeyToString(encryptedData, encoding);
            return (data.StartsWith("AES128-")) ? data.Substring(7) : data;
        }
    }
}
