/*
 * Resolves a connection string by key, builds a connection with ContextHelper.CreateConnection and
 * wraps it in a SqlConnectionProvider. Only a SqlConnection is accepted. Any other connection
 * type, or null, fails the type pattern, and an Exception naming the key is thrown.
 */
using System;
using Microsoft.Data.SqlClient;
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class ContextHelperProvider : IContextHelperProvider
    {
        private readonly IDatabaseConnectionConfigManager _databaseConnectionConfigManagerProvider;

        public ContextHelperProvider(IDatabaseConnectionConfigManager databaseConnectionConfigManagerProvider)
        {
            _databaseConnectionConfigManagerProvider = databaseConnectionConfigManagerProvider;
        }

        public ISqlConnectionProvider CreateSqlConnection(string key)
        {
            if (ContextHelper.CreateConnection(_databaseConnectionConfigManagerProvider.ConnectionString(key)) is SqlConnection sqlConnection)
            {
                return new SqlConnectionProvider(sqlConnection);
            }

            throw new Exception("Invalid database connection created for " + key);

        }
    }
}
