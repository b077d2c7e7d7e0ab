/*
 * Checks HealthCheckRepository.CheckDatabaseConnection with connections named in the test
 * configuration. A named connection whose provider answers SELECT 1 with an int is healthy, an
 * unknown name is not, and a blank name throws. The provider is the DbProviderFactory declared
 * below under the Npgsql namespace. Its connection only flips its open state, and its command
 * records the text it ran and returns 1.
 */
using System.Data;
using System.Data.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part003
{
    public class HealthCheckTests
    {
        private static HealthCheckRepository Repository() =>
            new HealthCheckRepository(new DatabaseConnectionConfigManager(new EncryptionProvider()), new NullLogger());

        [Fact]
        public void ADatabaseAnsweringSelectOneWithAnIntIsHealthy()
        {
            // App.config's HealthCheckPg names the Npgsql provider; ContextHelper finds the fake factory below by that name.
            Assert.True(Repository().CheckDatabaseConnection("HealthCheckPg"));
            // The recorded text shows that the health check ran exactly SELECT 1.
            Assert.Equal("SELECT 1", Npgsql.NpgsqlFactory.LastCommand);
        }

        [Fact]
        public void AnUnknownConnectionIsUnhealthyAndAMissingNameThrows()
        {
            // An unknown name yields false rather than an exception.
            Assert.False(Repository().CheckDatabaseConnection("NoSuchConnection"));
            Assert.Throws<ArgumentNullException>(() => Repository().CheckDatabaseConnection(" "));
        }
    }
}

namespace Npgsql
{
    /// <summary>
    /// Test fake under the name ContextHelper loads for the "Npgsql" provider: a connection whose SELECT 1
    /// answers an Int32, as PostgreSQL and SQL Server do.
    /// </summary>
    public class NpgsqlFactory : DbProviderFactory
    {
        /// <summary>
        /// Provider factories are reached through a public static Instance field, so this field
        /// must exist under this name.
        /// </summary>
        public static readonly NpgsqlFactory Instance = new NpgsqlFactory();
        /// <summary>
        /// The field is static, so it holds the last command from any test in the process; only the
        /// healthy-connection test reads it.
        /// </summary>
        public static string LastCommand;

        public override DbConnection CreateConnection() => new Connection();

        private class Connection : DbConnection
        {
            private ConnectionState _state = ConnectionState.Closed;
            public override string ConnectionString { get; set; }
            public override string Database => "gateway";
            public override string DataSource => "localhost";
            public override string ServerVersion => "16";
            public override ConnectionState State => _state;
            /// <summary>
            /// Open and Close only flip the reported state, and nothing is actually connected.
            /// </summary>
            public override void Open() => _state = ConnectionState.Open;
            public override void Close() => _state = ConnectionState.Closed;
            public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
            protected override DbCommand CreateDbCommand() => new Command();
        }

        private class Command : DbCommand
        {
            public override string CommandText { get; set; }
            public override int CommandTimeout { get; set; }
            public override CommandType CommandType { get; set; }
            public override bool DesignTimeVisible { get; set; }
            public override UpdateRowSource UpdatedRowSource { get; set; }
            protected override DbConnection DbConnection { get; set; }
            protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();
            protected override DbTransaction DbTransaction { get; set; }
            public override void Cancel() { }
            public override int ExecuteNonQuery() => throw new NotSupportedException();
            /// <summary>
            /// Every scalar query records its text and returns a boxed Int32 of 1, whatever the SQL
            /// says.
            /// </summary>
            public override object ExecuteScalar() { LastCommand = CommandText; return 1; }
            public override void Prepare() { }
            protected override DbParameter CreateDbParameter() => throw new NotSupportedException();
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw new NotSupportedException();
        }
    }
}
