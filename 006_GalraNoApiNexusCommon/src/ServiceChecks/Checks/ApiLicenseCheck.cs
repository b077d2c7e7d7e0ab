/*
 * Reports whether the main database holds a license key for the API product. Execute opens the
 * connection named "Main" through the context helper provider and reads one scalar. It reports
 * success when that value formats to non-blank text and an error otherwise. Any exception during
 * the check becomes an error report as well. It declares MainDbAccessCheck as its only dependency,
 * so the manager creates or enables that check alongside it.
 */
using System;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class ApiLicenseCheck
        : ServiceCheck
    {
        private readonly IContextHelperProvider _contextHelperProvider;
        public ApiLicenseCheck(
            IServiceCheckManager serviceCheckManager,
            IServiceCheckHelper serviceCheckHelper,
            ILogger logger,
            IContextHelperProvider contextHelperProvider)
            : base(serviceCheckManager, serviceCheckHelper, logger)
        {
            _contextHelperProvider = contextHelperProvider;
        }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies
        {
            // The dependency is given no parameters, so the provider derives its id from that
            // type's default parameters.
            get { return new[] { new ServiceCheckDependency(typeof(MainDbAccessCheck), null) }; }
        }

        public override bool IsConfigurationValid
        {
            get { return true; }
        }

        public override int ErrorInterval
        {
            get { return 30; }
        }

        public override async Task Execute()
        {
            try
            {
                // When CanPerformCheck is false, this returns without making any report.
                if (!CanPerformCheck()) return;

                var hasLicense = false;
                using (var connection = _contextHelperProvider.CreateSqlConnection("Main"))
                {
                    await connection.OpenAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT license_key FROM license_mstr WHERE product_id = 'API';";
                        var license = await command.ExecuteScalarAsync();
                        // Interpolation turns both null (no row) and DBNull (a null column) into
                        // empty text, so either case counts as a missing license.
                        hasLicense = !string.IsNullOrWhiteSpace($"{license}");
                    }
                    connection.Close();
                }

                if(hasLicense)
                {
                    ReportSuccess("API license is available");
                    return;
                }

                ReportError("API license is not available", null);
            }
            catch(Exception e)
            {
                // Connection and query failures end up here and are reported with the exception,
                // which keeps them apart from the plain "not available" case.
                ReportError("Failed to complete API license check", e);
            }
        }

        public override void ProcessException(Exception exception)
        {
            
        }

        protected override void Dispose(bool disposing)
        {
            
        }
    }

}
