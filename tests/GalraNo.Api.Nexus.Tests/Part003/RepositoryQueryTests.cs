/*
 * Checks that the gateway repositories' filter methods turn into the intended SQL by calling EF
 * Core's ToQueryString on the queries they return, so nothing is executed. Each repository is
 * built over a read-only or writable data context made from one shared configuration manager. Its
 * filter extension methods are chained, and the generated text is searched for table names, column
 * comparisons and parameter values. The second test shows that empty, null or blank criteria add
 * no WHERE clause at all.
 */
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part003
{
    // SQL Server can't run here: the queries are checked by the SQL the real SqlServer provider makes for them,
    // over the connections the test App.config names (built, never opened).
    public class RepositoryQueryTests
    {
        /// <summary>
        /// One manager serves every context; ConnectionTests shows it reading named connection
        /// strings and decrypting their #-prefixed credentials with this provider.
        /// </summary>
        private static readonly IDatabaseConnectionConfigManager Config = new DatabaseConnectionConfigManager(new EncryptionProvider());

        /// <summary>
        /// Each call builds a new context, so no repository shares tracking or query state with
        /// another block.
        /// </summary>
        private static ApiGatewayReadOnlyDataContext ReadOnly() => new ApiGatewayReadOnlyDataContext(Config);
        private static ApiGatewayWritableDataContext Writable() => new ApiGatewayWritableDataContext(Config);

        [Fact]
        public void TheRepositoriesQueryTheGatewayTablesThroughTheirFilters()
        {
            // The value of this id is irrelevant; any non-empty Guid makes the site filters emit a
            // site_id comparison.
            var siteId = Guid.NewGuid();

            using (var clients = new ClientReadOnlyRepository(ReadOnly()))
            {
                // String arguments are bound as @ parameters, so only the column and operator are
                // asserted; WithNameLike lowers the column and uses LIKE, which makes the name
                // match case-insensitive.
                var sql = clients.GetClients().WithCompanyNumber("1234").WithNameLike("Acme").ToQueryString();
                Assert.Contains("FROM [client]", sql);
                Assert.Contains("[c].[company_number] = @", sql);
                Assert.Contains("LOWER([c].[company_name]) LIKE", sql);
            }
            using (var sites = new SiteWritableRepository(Writable(), new NullLogger()))
            {
                var sql = sites.GetSites().WithSiteId(siteId).WithServerName("SQL01").WithDatabaseName("EHR").ToQueryString();
                Assert.Contains("FROM [site]", sql);
                Assert.Contains("[s].[site_id] = @", sql);
                Assert.Contains("[s].[server_name] = @", sql);
                Assert.Contains("[s].[database_name] = @", sql);
            }
            using (var licences = new MobileLicenseReadOnlyRepository(ReadOnly()))
            {
                // WithActiveLicensesOnly adds two conditions: activation at or before the server's
                // GETDATE() and deleted equal to false.
                var sql = licences.GetMobileLicenses().WithSiteId(siteId).WithLicenseKey("KEY").WithActiveLicensesOnly().WithProductId("ApiSuite").ToQueryString();
                Assert.Contains("FROM [mobile_license]", sql);
                Assert.Contains("[m].[license_key] = @", sql);
                Assert.Contains("[m].[activation_datetime] <= GETDATE()", sql);
                Assert.Contains("[m].[deleted] = CAST(0 AS bit)", sql);
                Assert.Contains("LOWER([m].[product_id]) = @", sql);
                // ToQueryString lists each parameter's value ahead of the SQL, so finding
                // N'apisuite' shows "ApiSuite" was lowered before it was bound.
                Assert.Contains("N'apisuite'", sql);
            }
            using (var users = new UserReadOnlyRepository(ReadOnly()))
            {
                // WithActiveLicense becomes a test of the ng_licensed bit being true.
                var sql = users.GetMobileUsers().WithSiteId(siteId).WithEmailAddress("a@b.c").WithActiveLicense().ToQueryString();
                Assert.Contains("FROM [mobile_user]", sql);
                Assert.Contains("[m].[ng_email] = @", sql);
                Assert.Contains("[m].[ng_licensed] = CAST(1 AS bit)", sql);
            }
            using (var admins = new AdminReadOnlyRepository(ReadOnly()))
            {
                // A mixed-case user name is passed; the SQL compares it against the lowered email
                // column.
                var sql = admins.GetAdmins().WithUserName("Admin@Example.com").ToQueryString();
                Assert.Contains("FROM [admin_users]", sql);
                Assert.Contains("LOWER([a].[email]) = @", sql);
            }
            using (var options = new ConfigurationOptionsWritableRepository(Writable()))
            {
                // All three option filters compare lowered columns, and the key name's value is
                // lowered as well, as the literal checked below shows.
                var sql = options.GetConfigurationOptions().WithAppName("API").WithInstanceName("Default").WithKeyName("CloudGateway/AuthKey").ToQueryString();
                Assert.Contains("FROM [configuration_options]", sql);
                Assert.Contains("LOWER([c].[app_name]) = @", sql);
                Assert.Contains("LOWER([c].[instance_name]) = @", sql);
                Assert.Contains("LOWER([c].[key_name]) = @", sql);
                Assert.Contains("N'cloudgateway/authkey'", sql);
            }
            using (var upgrades = new AutoUpgradeReadOnlyRepository(ReadOnly()))
            {
                // No filters are applied here, so only the table is checked.
                Assert.Contains("FROM [auto_upgrade]", upgrades.GetAllAutoUpgrades().ToQueryString());
            }
        }

        [Fact]
        public void EmptyCriteriaLeaveTheSiteAndLicenceQueriesUnfiltered()
        {
            // Guid.Empty, "" and null each count as no criterion, so four filter calls still leave
            // the query without a WHERE clause.
            using (var sites = new SiteReadOnlyRepository(ReadOnly()))
                Assert.DoesNotContain("WHERE", sites.GetSites().WithSiteId(Guid.Empty).WithClientId(Guid.Empty).WithServerName("").WithDatabaseName(null).ToQueryString());

            // A product id of a single space is also skipped, so whitespace-only text counts as
            // blank for this filter.
            using (var licences = new MobileLicenseWritableRepository(Writable()))
                Assert.DoesNotContain("WHERE", licences.GetMobileLicenses().WithLicenseId(Guid.Empty).WithClientId(Guid.Empty).WithLicenseKey(null).WithProductId(" ").ToQueryString());

            using (var clients = new ClientReadOnlyRepository(ReadOnly()))
                Assert.DoesNotContain("WHERE", clients.GetClients().WithCompanyNumber("").ToQueryString());
        }
    }
}
