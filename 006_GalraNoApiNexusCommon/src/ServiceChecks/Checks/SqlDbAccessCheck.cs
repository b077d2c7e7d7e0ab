/*
 * Shared base for database access checks. A derived check calls the protected Execute with a
 * connection name. Execute opens a connection created by the context helper provider, runs one
 * scalar query and reports success only if both steps finish. ProcessException walks an exception
 * and its inner exceptions and triggers an early check when a SqlException carries a number from a
 * fixed set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public abstract class SqlDbAccessCheck : ServiceCheck
    {
        /// <summary>
        /// SqlException.Number values that make ProcessException trigger a recheck.
        /// </summary>
        private readonly HashSet<int> _knownSqlDownExceptionNumbers = new HashSet<int>
        {
            -2,
            -1,
            2,
            53,
            4060,
            18401,
            18456,
            18470,
            40613
        };

        private readonly IContextHelperProvider _contextHelperProvider;

        protected SqlDbAccessCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , IContextHelperProvider contextHelperProvider)
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger)
        {
            _contextHelperProvider = contextHelperProvider;
        }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => null;
        public override bool IsConfigurationValid => true;
        public override int ErrorInterval => 30;
        public override void ProcessException(Exception exception)
        {
            try
            {
                // No trigger while the check is disabled or already in the error state.
                if (!Enabled || CheckState == State.Error)
                    return;

                while (exception != null)
                {
                    // Only SqlException instances are matched; other exception types in the chain
                    // are passed over until an inner one matches.
                    if (exception is SqlException sqlException && _knownSqlDownExceptionNumbers.Contains(sqlException.Number))
                    {
                        TriggerCheck();
                        return;
                    }

                    exception = exception.InnerException;
                }
            }
            catch (Exception ex)
            {
                LogError("Could not process exception", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            //Do nothing here.
        }

        protected async Task Execute(string configConnectionName)
        {
            try
            {
                if (!CanPerformCheck())
                    return;

                // The using blocks dispose the command and the connection even when opening or the
                // query throws; that exception then reaches the catch below.
                using (var connection = _contextHelperProvider.CreateSqlConnection(configConnectionName))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        // The returned value is not read; a completed round trip is what counts.
                        command.CommandText = "SELECT 3001;";
                        await command.ExecuteScalarAsync();
                    }

                    connection.Close();
                }

                ReportSuccess($"Database '{configConnectionName}' is available");
            }
            catch (Exception exception)
            {
                ReportError($"Failed to complete database access check for '{configConnectionName}'", exception);
            }
        }
    }
}
