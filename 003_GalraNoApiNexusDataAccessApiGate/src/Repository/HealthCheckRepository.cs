/*
 * Checks that a named database connection works. It resolves the connection string through the
 * config manager and opens a connection from ContextHelper. It then logs the database and server,
 * runs SELECT 1 and reports true only when the scalar is 1. Any exception from lookup, opening or
 * the query is logged and turned into false, but a blank name throws before the try.
 */
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Logger;
using System;
using System.Data;
using System.Data.Common;
namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class HealthCheckRepository : IHealthCheckRepository
    {
        private readonly IDatabaseConnectionConfigManager _configManager;
        private readonly ILogger _logger;
        public HealthCheckRepository(IDatabaseConnectionConfigManager configManager, ILogger logger)
        {
            _configManager = configManager;
            _logger = logger;
        }
        public bool CheckDatabaseConnection(string connectionName)
        {
            // Whitespace-only names also throw here, outside the try, so the caller sees the
            // exception rather than false.
            if (string.IsNullOrWhiteSpace(connectionName))
            {
                throw new ArgumentNullException("connectionName", "Connection name is required to check database connection.");
            }
            try
            {
                using (DbConnection connection = ContextHelper.CreateConnection(_configManager.ConnectionString(connectionName)))
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        _logger.Info($"{Environment.NewLine}Connection Name: {connectionName}{Environment.NewLine}Database: {connection.Database}{Environment.NewLine}ServerName: {connection.DataSource}{Environment.NewLine}Info: {connection}{Environment.NewLine}");
                        command.CommandText = "SELECT 1";
                        command.CommandType = CommandType.Text;
                        connection.Open();
                        // Providers return SELECT 1 as a 32- or 64-bit integer; both convert.
                        long result = Convert.ToInt64(command.ExecuteScalar());
                        // Closing before the result check does no harm; the using blocks also
                        // dispose the command and connection on every path.
                        connection.Close();
                        if (result == 1)
                        {
                            return true;
                        }
                        _logger.Error($"SELECT 1 returned {result} for the connection {connectionName}");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures never propagate: the message and exception are logged and the check
                // reports false.
                _logger.Error(e.Message, e);
                return false;
            }
        }
    }
}
