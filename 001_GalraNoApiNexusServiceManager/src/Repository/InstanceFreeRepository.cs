/*
 * Runs raw SQL against the database reached through a caller-supplied connection string. It reads
 * a site identifier and a GCN, upserts one configuration option, and probes the connection. Every
 * method takes its connection from the injected factory and disposes both the connection and the
 * command before returning. Nothing is cached between calls. The option writer binds its values as
 * command parameters through the shared AddParameter helper.
 */
using System;
using System.Data.Common;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Factories.ConnectionFactories;

namespace GalraNo.Api.Nexus.ServiceManager.Repository
{
    /// <summary>
    /// Raw SQL over the connection IDbConnectionFactory opens for a connection string.
    /// </summary>
    public class InstanceFreeRepository : IInstanceFreeRepository
    {
        /// <summary>
        /// Holds no connection of its own: each call asks the factory for one.
        /// </summary>
        private readonly IDbConnectionFactory _connectionFactory;

        public InstanceFreeRepository(IDbConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Null when the option is missing.
        /// </summary>
        public string GetSiteId(string connectionString)
        {
            // ExecuteScalar returns null when no row matches. When the row exists but option_value
            // is NULL it returns DBNull, whose ToString gives an empty string, so that case yields
            // "" rather than null.
            using (var connection = _connectionFactory.OpenConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "select option_value from configuration_options where app_name = 'API' and instance_name = 'NexusPLSR' and key_name = 'SiteId'";
                return command.ExecuteScalar()?.ToString();
            }
        }

        /// <summary>
        /// Int32.MinValue when sys_info has no row or a null gcn, as DatabaseEngine.GetGcn gives.
        /// </summary>
        public int GetGcn(string connectionString)
        {
            using (var connection = _connectionFactory.OpenConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "select gcn from sys_info";
                // Only the first column of the first row is read, so with several sys_info rows
                // the rest are ignored.
                var gcn = command.ExecuteScalar();
                // Convert.ToInt32 throws OverflowException for a gcn outside the Int32 range. A
                // stored gcn that equals Int32.MinValue cannot be told apart from a missing one.
                return gcn == null || gcn == DBNull.Value ? Int32.MinValue : Convert.ToInt32(gcn);
            }
        }

        /// <summary>
        /// Updates the option's value when the row exists, otherwise inserts it, in one batch.
        /// </summary>
        public void AddOrUpdateDatabaseConfigurationOption(string connectionString, ConfigurationOption configurationOption)
        {
            using (var connection = _connectionFactory.OpenConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                // A T-SQL batch. If the update matches no row, @@ROWCOUNT is 0 and the insert
                // runs. If it matches one or more rows, no insert happens. On the update path only
                // option_value, modified_by and modify_timestamp change, and the created fields
                // are not used.
                command.CommandText =
                    "update configuration_options set option_value = @optionValue, modified_by = @modifiedBy, modify_timestamp = @modifyTimestamp " +
                    "where app_name = @appName and instance_name = @instanceName and key_name = @keyName; " +
                    "if @@ROWCOUNT = 0 " +
                    "insert into configuration_options (app_name, instance_name, key_name, option_value, created_by, create_timestamp, modified_by, modify_timestamp) " +
                    "values (@appName, @instanceName, @keyName, @optionValue, @createdBy, @createTimestamp, @modifiedBy, @modifyTimestamp)";
                AddParameter(command, "@appName", configurationOption.AppName);
                AddParameter(command, "@instanceName", configurationOption.InstanceName);
                AddParameter(command, "@keyName", configurationOption.KeyName);
                // Only the option value is mapped from null to DBNull. The other values are bound
                // exactly as the model holds them.
                AddParameter(command, "@optionValue", (object)configurationOption.OptionValue ?? DBNull.Value);
                AddParameter(command, "@createdBy", configurationOption.CreatedBy);
                AddParameter(command, "@createTimestamp", configurationOption.CreateTimestamp);
                AddParameter(command, "@modifiedBy", configurationOption.ModifiedBy);
                AddParameter(command, "@modifyTimestamp", configurationOption.ModifyTimestamp);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true when the server answers SELECT 1. Nothing is caught here, so any exception
        /// from getting the connection or running the query reaches the caller instead of producing
        /// false.
        /// </summary>
        public bool CheckConnection(string connectionString)
        {
            using (var connection = _connectionFactory.OpenConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT 1";
                return Convert.ToInt32(command.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// The parameter comes from command.CreateParameter, so it is the provider's own parameter
        /// type.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
