/*
 * Covers DatabaseConnectionConfigManager reading named connection strings from the test
 * App.config. It decrypts #-prefixed User Id and Password values with EncryptionProvider's user or
 * password key, and it refuses entries without credentials unless they use integrated security.
 * ContextHelper.CreateConnection then turns the builder into a SqlConnection that is not opened.
 * Other tests check ReflectionUtils loading an assembly by name to resolve a type. In a collection
 * that runs alone, a last test checks that CreateConnection still works when the process has no
 * entry assembly.
 */
using System.Configuration;
using System.Reflection;
using System.Text;
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Encryption;
using Microsoft.Data.SqlClient;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part004
{
    public class ConnectionTests
    {
        [Fact]
        public void ReadsAConnectionStringWithEncryptedCredentialsAndBuildsItsConnection()
        {
            // App.config: User Id and Password are #-values made with EncryptionProvider; Connection Timeout=60.
            var builder = new DatabaseConnectionConfigManager(new EncryptionProvider()).ConnectionString("GalraNoApi_ReadOnly");

            Assert.Equal("apiuser", builder["User Id"]);
            Assert.Equal("S3cret!", builder["Password"]);

            // The timeout below is 15 although App.config sets 60, so the created connection does
            // not carry the configured timeout; the decrypted user id does reach its connection
            // string.
            using var connection = ContextHelper.CreateConnection(builder);
            var sql = Assert.IsType<SqlConnection>(connection);
            Assert.Equal("gateway-db", sql.DataSource);
            Assert.Equal("ApiGateway", sql.Database);
            Assert.Equal(15, sql.ConnectionTimeout);
            Assert.Equal("apiuser", new SqlConnectionStringBuilder(sql.ConnectionString).UserID);
            // Building the connection must not open it; the server is never contacted.
            Assert.Equal(System.Data.ConnectionState.Closed, sql.State);
        }

        /// <summary>
        /// Rows: a plain value comes back unchanged whatever key is named; a #-value decrypts with
        /// its key; and a decrypted "AES128-apiuser" loses its prefix to give "apiuser".
        /// </summary>
        [Theory]
        [InlineData("apiuser", false, DecryptionKey.UserKey, "apiuser")]
        [InlineData("apiuser", true, DecryptionKey.Default, "apiuser")]
        [InlineData("AES128-apiuser", true, DecryptionKey.UserKey, "apiuser")]
        [InlineData("S3cret!", true, DecryptionKey.PasswordKey, "S3cret!")]
        [InlineData("AES128-S3cret!", true, DecryptionKey.PasswordKey, "S3cret!")]
        public void DecryptsHashValuesWithTheirKeyAndDropsTheAes128Prefix(string plain, bool encrypted, DecryptionKey key, string expected)
        {
            var provider = new EncryptionProvider();
            // Any key other than PasswordKey encrypts with the user key, so the Default row shows
            // that Default decrypts user-key text; Encoding.Unicode is used on both sides.
            var value = !encrypted ? plain
                : "#" + (key == DecryptionKey.PasswordKey ? provider.EncryptWithPasswordKey(plain, Encoding.Unicode) : provider.EncryptWithUserKey(plain, Encoding.Unicode));

            Assert.Equal(expected, new DatabaseConnectionConfigManager(provider).DecryptConnectionStringValue(value, key));
        }

        /// <summary>
        /// A missing connection and one without credentials both raise
        /// ConfigurationErrorsException; integrated security needs no credentials.
        /// </summary>
        [Theory]
        [InlineData("NoSuchConnection", true)]
        [InlineData("NoCredentials", true)]
        [InlineData("IntegratedSecurity", false)]
        public void CredentialsAreRequiredUnlessIntegratedSecurity(string name, bool refused)
        {
            var manager = new DatabaseConnectionConfigManager(new EncryptionProvider());
            var error = Record.Exception(() => manager.ConnectionString(name));

            if (refused)
                Assert.IsType<ConfigurationErrorsException>(error);
            else
                Assert.Null(error);
        }

        [Fact]
        public void FindsATypeInAnAssemblyItLoadsFirst()
        {
            // The assembly name is passed separately so GetTypeFromName can load it before
            // resolving the type; ?. makes a null result fail the equality instead of throwing.
            Assert.Equal("System.Formats.Tar.TarFile", ReflectionUtils.GetTypeFromName("System.Formats.Tar.TarFile", "System.Formats.Tar")?.FullName);
        }
    }

    // The entry assembly is process-wide, so this runs alone.
    [CollectionDefinition("entry assembly", DisableParallelization = true)]
    public class EntryAssemblyCollection { }

    [Collection("entry assembly")]
    public class ConnectionWithoutEntryAssemblyTests
    {
        [Fact]
        public void AHostWithoutAnEntryAssemblyBuildsTheGivenConnectionString()
        {
            var entry = Assembly.GetEntryAssembly();
            // Clearing the entry assembly affects the whole process, which is why it is restored
            // in finally and the collection disables parallel runs.
            Assembly.SetEntryAssembly(null);
            try
            {
                using var connection = ContextHelper.CreateConnection(new SqlConnectionStringBuilder("Data Source=gateway-db;Initial Catalog=ApiGateway;Integrated Security=true"));
                Assert.Equal("gateway-db", ((SqlConnection)connection).DataSource);
                // A null builder gives a connection with an empty connection string rather than an
                // exception.
                Assert.Empty(ContextHelper.CreateConnection(null).ConnectionString);
            }
            finally
            {
                Assembly.SetEntryAssembly(entry);
            }
        }
    }
}
