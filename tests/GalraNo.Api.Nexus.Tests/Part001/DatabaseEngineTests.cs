/*
 * Checks the service manager's database work against in-process objects. A connection string is
 * built, written into a config file and parsed back. A licence key is validated before a site is
 * activated, and the install record gains this machine once per product. The repository's LINQ
 * queries are rendered to SQL through the SqlServer provider. Login, security-group and
 * service-user-id logic runs over repository answers that each test supplies. Repository members a
 * test doesn't answer return null or the type's default, so each test names only the calls its own
 * path makes.
 */
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Engines.Contracts;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Data.Context;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Engine.Extensions;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Repository;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using StructureMap;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part001
{
    /// <summary>
    /// The connection string, the licence check and the EHR database work of the engines. SQL Server
    /// can't run here: the repository's queries are checked by the SQL the real SqlServer provider
    /// makes for them over a connection that is built, never opened.
    /// </summary>
    public class DatabaseEngineTests
    {
        /// <summary>
        /// Builds the real repository so its queries are translated by the SqlServer provider. The
        /// connection exists only so the provider has something to work with, and ToQueryString
        /// never opens it. Every config-manager member other than CreateConnection answers null or
        /// a default.
        /// </summary>
        private static InstallerRepository Repository()
        {
            var config = Fake<IConfigManager>.Of(("CreateConnection", _ => new SqlConnection("Data Source=SQL01;Initial Catalog=EHR")));
            return new InstallerRepository(new InstallerContext(Fake<ILogger>.Of(), null, new VolatileCache(), config));
        }

        /// <summary>
        /// Gives a DatabaseEngine whose repository GetUsers returns exactly the users passed in, or
        /// an empty query when none are passed. Every other repository call returns null or a
        /// default.
        /// </summary>
        private static DatabaseEngine Engine(params UserDto[] users) => FakeEhr.Over(("GetUsers", _ => users.AsQueryable()));

        [Fact]
        public void TheConnectionStringWrittenIntoAServicesConfigReadsBackWithItsPassword()
        {
            // The setting carries no password, so the engine has to take it from the cache for the
            // parsed-back password to match.
            var setting = new ApiDatabase { ServerName = "SQL01", Database = "EHR", UserName = "apiuser" };
            // This instance name ends up inside the Application Name of the built connection
            // string.
            var cache = new VolatileCache { InstanceName = "sql01.ehr" };
            cache.Set(setting, "S3cret!".ToSecureString());
            var engine = new DatabaseConnectionStringEngine(cache, Fake<ISettingsFactory>.Of(("GetOrCreateSetting", _ => setting)),
                new SecureStringEncryptionProvider(new EncryptionProvider()));
            // Only its configuration-file methods are called, so all its constructor dependencies
            // are left null.
            var service = new UpdateService(null, null, null, null, null, null);
            var folder = Directory.CreateTempSubdirectory().FullName;
            var configFile = service.GetConfigurationFilePath(folder);
            // Seeding an existing Main entry means the update has to replace a value rather than
            // fill an empty section.
            File.WriteAllText(configFile, "<configuration><connectionStrings><add name=\"Main\" connectionString=\"old\" /></connectionStrings></configuration>");

            var connectionString = engine.CreateDatabaseConnectionString();
            Assert.True(service.UpdateConnectionStringConfigurationFile(connectionString, configFile));

            var written = service.GetConnectionString(configFile);
            Assert.Equal(connectionString, written);
            Assert.Contains("Application Name=\"GalraNo API Suite Manager - sql01.ehr\"", written);
            Assert.Contains("TrustServerCertificate=False", written);
            // DetermineServerName echoes its first argument, so the server name comes back exactly
            // as it was written.
            var dataAccess = Fake<IConfigurationUtilsDataAccess>.Of(("DetermineServerName", a => a[0]));
            // Parsing the written string must recover all four parts, the password included. That
            // proves the password went into the string in a form this parser reads back.
            using var components = new ConfigurationUtils(new DatabaseConnectionConfigManager(new EncryptionProvider()), dataAccess).GetDatabaseConnectionComponents(written);
            Assert.Equal(("SQL01", "EHR", "apiuser", "S3cret!"), (components.ServerName, components.Database, components.UserId, components.Password));
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task AnInvalidLicenceKeyIsRefusedBeforeTheSiteIsActivated()
        {
            var activations = 0;
            // The licence table holds one API entry whose key the real LicenseEngine can't turn
            // into a licence.
            var databaseEngine = FakeEhr.Over(("GetLicenseMasterEntry", _ => new[] { new ServiceManager.Data.Model.LicenseMasterEntry { product_id = "API", license_key = "not-a-licence" } }.AsQueryable()));
            // Counts activation calls so the test can prove that the refusal happens first.
            var siteActivation = Fake<ISiteActivationManager>.Of(("SiteActivation", _ => { activations++; return Task.FromResult(new ActivationResult()); }));
            var siteManager = new SiteManager(databaseEngine, siteActivation, new Progress<ProgressReporting>(), new LicenseEngine(new EncryptionProvider()), null, new VolatileCache());

            await Assert.ThrowsAsync<ArgumentException>(() => siteManager.ActivateSite("EHR", "SQL01", "Prod", "Production", "5.9.1.100"));
            // No activation call was made, so the licence is validated before the site is
            // activated, not after.
            Assert.Equal(0, activations);
        }

        [Fact]
        public void TheInstallRecordListsThisNodeOnceUnderEdgeAndRosetta()
        {
            var setting = new ApiDatabase { ServerName = "SQL01", LicensedServerNameEscaped = "SQL01", Database = "EHR" };
            var engine = new InstallConfigurationManipulatorEngine(Fake<ISettingsFactory>.Of(("GetOrCreateSetting", _ => setting)), null);
            var request = new ProductVersionRequest { SiteId = "site-1" };
            var edge = new ProductVersionResponse { ProductName = "GalraNo.Api.Edge", ProductVersion = "1.0.0" };
            var rosetta = new ProductVersionResponse { ProductName = "GalraNo.Rosetta.Api", ProductVersion = "1.0.0" };
            // A node name that can't equal this machine's, naming another server that already has
            // the products installed.
            var otherNode = Environment.MachineName + "-2";

            // Creating the record for the Rosetta product puts this machine in the second
            // ApiInstances entry only.
            var record = engine.CreateInstallConfigurationJson(request, rosetta);
            Assert.Equal(new[] { Environment.MachineName }, record["InstallConfiguration"]["Nexus"]["ApiInstances"][1]["InstalledNodes"].Values<string>());

            // Both node lists are replaced so the updates start from a record that another machine
            // wrote.
            record["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"] = new JArray(otherNode);
            record["InstallConfiguration"]["Nexus"]["ApiInstances"][1]["InstalledNodes"] = new JArray(otherNode);
            var text = record.ToString();
            // Each product is applied twice through the text form. The second pass must find this
            // machine already listed and leave the list as it is.
            foreach (var product in new[] { edge, rosetta, edge, rosetta })
            {
                text = engine.UpdateInstallConfigurationJson(text, request, product, setting);
            }

            var instances = JObject.Parse(text)["InstallConfiguration"]["Nexus"]["ApiInstances"];
            // The earlier node stays first, and this machine is appended exactly once in each
            // instance.
            Assert.Equal(new[] { otherNode, Environment.MachineName }, instances[0]["InstalledNodes"].Values<string>());
            Assert.Equal(new[] { otherNode, Environment.MachineName }, instances[1]["InstalledNodes"].Values<string>());
        }

        [Fact]
        public void TheRepositoryQueriesTheEhrTablesItMaps()
        {
            using (var repository = Repository())
            {
                var productId = "API";
                // Holding the product id in a captured local makes EF Core send it as a parameter,
                // which the @ check expects; a constant would be inlined into the SQL instead.
                var sql = repository.GetLicensedApiUsers().Where(u => u.ProductId == productId).ToQueryString();
                Assert.Contains("FROM [license_detail] AS [l]", sql);
                // limit_value is a string column, so the join compares it with user_id converted
                // to varchar(11).
                Assert.Contains("INNER JOIN [user_mstr] AS [u] ON [l].[limit_value] = CONVERT(varchar(11), [u].[user_id])", sql);
                Assert.Contains("[l].[limit_id] = 'APIUSER'", sql);
                Assert.Contains("[l].[product_id] = @", sql);

                sql = repository.GetUsers().WithLoginIds(new List<string> { "Pat_00001_0001", "Pat_00001_0002" }).ToQueryString();
                // Carriage returns are removed so the multi-line CASE matches whichever newline
                // the provider writes.
                Assert.Contains("CASE\n    WHEN [u].[delete_ind] = 'Y'", sql.Replace("\r", ""));
                Assert.Contains("[u].[login_id] IN (", sql);

                // The filters chain on one IQueryable, so each one adds its condition to the same
                // query.
                sql = repository.GetLicenseDetails().WithProductId("API").WithLimitId("APIUSER").WithUserIds(new List<string> { "-2014", "-2015" }).ToQueryString();
                Assert.Contains("[l].[limit_value] IN (", sql);

                sql = repository.GetNxmdPractices().WithEnterpriseId("00001").WithPracticeId("0001").ToQueryString();
                Assert.Contains("FROM [nxmd_practices]", sql);
            }
        }

        [Fact]
        public void APatientAccessLoginIsNamedAfterItsPracticeWithAChecksumEmail()
        {
            // The login id is Pat_ followed by the first two arguments joined by an underscore.
            var login = Engine().CreateUserMasterEntryLogin("678", "9", "1234", 5);

            // CRC-32 of "123456789" (site id, gcn, enterprise and practice joined) is CBF43926.
            Assert.Equal(("Pat_678_9", "PatientApiSvc_CBF43926@galrano.com"), (login.LoginId, login.EmailLoginId));
            // The plain password is a newly made GUID string, and its hash is checked only by its
            // shape.
            Assert.True(Guid.TryParse(login.Password, out _));
            Assert.DoesNotContain("0A", login.HashedPassword);
            Assert.InRange(login.HashedPassword.Length, 20, 40);
        }

        [Fact]
        public void EachPracticeGetsOneNegativeServiceAccountsGroup()
        {
            // The practice starts with one group that has a positive id.
            var groups = new List<ServiceManager.Data.Model.SecurityGroup> { new() { enterprise_id = "00001", practice_id = "0001", group_id = 3, group_name = "Admins" } };
            // Created groups are appended to the same list that GetSecurityGroups reads, so the
            // second activation sees the group the first one made.
            var engine = FakeEhr.Over(("GetSecurityGroups", _ => groups.AsQueryable()), ("CreateSecurityGroup", a =>
            {
                groups.Add(new() { enterprise_id = (string)a[0], practice_id = (string)a[1], group_id = (int)a[2], group_name = "Service Accounts" });
                return groups.Last();
            }));

            engine.ActivateServiceUser(new UserDto { UserId = -2014 }, "00001", "0001", false);
            engine.ActivateServiceUser(new UserDto { UserId = -2014 }, "00001", "0001", false);

            // Although activation ran twice, only one Service Accounts group was added, with id
            // -1.
            Assert.Equal(new[] { 3, -1 }, groups.Select(g => g.group_id));
        }

        [Theory]
        [InlineData(-2013, -5, 1)]
        [InlineData(-3000, -2014, -3000, 7)]
        public void NewServiceUserIdsCountDownFromBelowTheFloor(int expected, params int[] userIds)
        {
            // With ids -5 and 1 the result is -2013, and with -2014, -3000 and 7 it is -3000. Both
            // results are the smaller of -2013 and the lowest id given.
            Assert.Equal(expected, Engine(userIds.Select(id => new UserDto { UserId = id }).ToArray()).GetMinServiceUserId());
        }
    }
}
