/*
 * Drives the site activation manager and the SmartStyle URL manager against a locally started
 * management API, with the install database replaced by an in-memory option store. Activation
 * calls the API and stores the returned authorization key as a database option, and later calls on
 * the site pass that key. The API's own state is read directly to check what it received. A
 * settings class answers Stub for the Environment key, and a repository class wraps the shared
 * store and counts writes. The SmartStyle test uses that count to show that an unchanged URL is
 * not written again.
 */
using GalraNo.Api.Common.Authentication;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.DataAccess.Repository;
using GalraNo.Api.Nexus.Common.Engine;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Stubs.ManagementApi;
using StructureMap;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>
    /// 006's site activation and SmartStyle URL, against the management API stand-in. SQL
    /// Server can't run here: the install database is an in-memory IInstallRepository.
    /// </summary>
    public sealed class SiteActivationTests : IDisposable
    {
        private readonly RunningManagementApi _api = ManagementApiServer.Start(0);
        /// <summary>
        /// Shared by every repository the container creates, so options written by one call are
        /// read by the next.
        /// </summary>
        private readonly InMemoryInstallRepository.Store _db = new();
        private readonly ISiteActivationManager _manager;
        private readonly SmartStyleUrlManager _smartStyle;
        /// <summary>
        /// Static, so one id serves every test in the class; each test starts its own API server,
        /// which knows no site until it is activated.
        /// </summary>
        private static readonly Guid SiteId = Guid.NewGuid();

        public SiteActivationTests()
        {
            // A factory lambda, so each resolution builds a new repository over the same store.
            var container = new Container(c => c.For<IInstallRepository>().Use(() => new InstallRepositoryOver(_db)));
            // The setting answers Stub, the name StubEnvironment reports, so requests are expected
            // to go to the local server's URL.
            var environment = new CurrentEnvironment(new Setting("Stub"), new IEnvironment[] { new Production(), new StubEnvironment(_api.BaseUrl + "/") });
            var authorization = new InternalAuthorization(new AuthorizationProvider(new SignatureProvider()));
            _manager = new SiteActivationManager(new SiteActivationEngine(new NullLogger(), container, authorization), environment);
            _smartStyle = new SmartStyleUrlManager(new NullLogger(), new SmartStyleUrlEngine(container), environment);
        }

        public void Dispose() => _api.Dispose();

        /// <summary>
        /// Every activation uses the same site and fixed details; only the client name varies.
        /// </summary>
        private Task<ActivationResult> Activate(string clientName = "Client A") =>
            _manager.SiteActivation(SiteId, 1234, clientName, "SuiteManager", "NGProd", "SQL01", "Prod", "Production", "5.9.1.100", null);

        [Fact]
        public async Task ActivatesTheSiteStoresItsKeyAndKeepsTheSiteCurrent()
        {
            var result = await Activate();

            Assert.True(result.IsSuccessful, result.GenerateErrorMessage().ToString());
            var key = _manager.GetAuthorizationKey();
            // The key is expected as 128 lowercase hex characters, which is 64 bytes.
            Assert.Matches("^[0-9a-f]{128}$", key);
            var site = _api.State.GetSite(SiteId);
            Assert.Equal(key, site.AuthKey);
            Assert.Equal("Production", site.EnvironmentType);
            Assert.Equal(("NGProd", "SQL01", "5.9.1"), (site.DatabaseName, site.DatabaseServer, site.EhrVersion));

            Assert.True(await _manager.SetClientEmail(SiteId, key, "SuiteManager", "ops@example.com"));
            await _manager.UpdateEnvironmentType(_api.BaseUrl + "/", key, "SuiteManager", SiteId, "Non Production");
            await _manager.UpdateIsServiceAccountCredentialValidFlag(SiteId, "SuiteManager", true);

            var model = await _manager.GetSiteById(SiteId, key);
            Assert.Equal(("ops@example.com", "Non Production"), (model.ClientEmail, model.EnvironmentType));
            Assert.True(_api.State.GetSite(SiteId).IsServiceAccountCredentialValid);

            // Null values clear the email and the credential flag at the API rather than being
            // skipped.
            Assert.True(await _manager.SetClientEmail(SiteId, key, "SuiteManager", null));
            await _manager.UpdateIsServiceAccountCredentialValidFlag(SiteId, "SuiteManager", null);
            Assert.Equal((null, null), (_api.State.GetSite(SiteId).ClientEmail, _api.State.GetSite(SiteId).IsServiceAccountCredentialValid));
        }

        [Fact]
        public async Task AStoredKeyOnlyUpdatesTheSite()
        {
            await Activate();
            var key = _manager.GetAuthorizationKey();

            // A second activation with a stored key must succeed, keep the same key and leave the
            // site's details unchanged.
            Assert.True((await Activate()).IsSuccessful);

            Assert.Equal(key, _manager.GetAuthorizationKey());
            Assert.Equal("NGProd", _api.State.GetSite(SiteId).DatabaseName);
        }

        [Fact]
        public async Task AClientNameMismatchIsReportedAndNoKeyIsStored()
        {
            await Activate("Client A");
            // With the key deleted, the next activation starts afresh, and the API refuses it
            // because the client name differs from the site's.
            _manager.DeleteAuthorizationKey();

            var result = await Activate("Client B");

            var response = Assert.IsType<SiteActivationResponse>(result);
            Assert.False(response.IsSuccessful);
            Assert.True(response.ClientNameMismatch);
            Assert.Null(_manager.GetAuthorizationKey());
        }

        [Fact]
        public async Task AnUnknownSiteGivesNoModelAndTheEmailIsNotSaved()
        {
            // A key exists locally, but the site was never activated at this test's API server.
            _manager.GenerateAndAddAuthorizationKey();
            var key = _manager.GetAuthorizationKey();

            Assert.Null(await _manager.GetSiteById(SiteId, key));
            Assert.False(await _manager.SetClientEmail(SiteId, key, "SuiteManager", "ops@example.com"));
        }

        [Fact]
        public void AGeneratedKeyIsStoredUntilDeleted()
        {
            _manager.GenerateAndAddAuthorizationKey();
            Assert.Matches("^[0-9a-f]{128}$", _manager.GetAuthorizationKey());

            _manager.DeleteAuthorizationKey();
            Assert.Null(_manager.GetAuthorizationKey());
            // Deleting a key that is already gone must not throw.
            _manager.DeleteAuthorizationKey();
        }

        [Fact]
        public void TheSmartStyleUrlIsWrittenOnlyWhenItDiffers()
        {
            // The first update writes the URL under API and ExternalApps, with the repository's
            // server time as its modify timestamp.
            _smartStyle.UpdateSmartStyleUrl();
            var option = Assert.Single(_db.Options, o => o.KeyName == "SmartStyleUrl");
            Assert.Equal(("API", "ExternalApps", StubEnvironment.SmartStyle, InMemoryInstallRepository.ServerTime),
                (option.AppName, option.InstanceName, option.OptionValue, option.ModifyTimestamp));

            var writes = _db.Writes;
            _smartStyle.UpdateSmartStyleUrl();
            // The write count is unchanged because the second call found the same value and wrote
            // nothing.
            Assert.Equal(writes, _db.Writes);
        }

        [Fact]
        public void InternalHeadersAreSignedWithTheSecretAsKey()
        {
            // Signs a POST with a fixed URL, user, password hash and body, then verifies the
            // signature with a new SignatureProvider.
            const string url = "http://localhost:81/mgmt/api/sites/42";
            var headers = new InternalAuthorization(new AuthorizationProvider(new SignatureProvider()))
                .GenerateInternalAuthHeaders(url, "site-42", "0a1b2c", "{}", "SuiteManager", HttpMethod.Post);

            // The header holds the scheme, the user as credential and the signature; only the part
            // after this prefix is verified.
            const string prefix = "GALRANO-AMB-API-V2 Credential=site-42, Signature=";
            Assert.StartsWith(prefix, headers["Authorization"]);
            Assert.Equal("SuiteManager", headers["X-NG-Product"]);
            // The request must repeat every signed part exactly, including the date header the
            // generator chose, or verification fails.
            var request = new AuthorizationRequest
            {
                Schema = AuthorizationHeaderSchema.GalranoAmbApiV2, RequestDate = headers["X-NG-Date"], ProductId = "SuiteManager",
                Url = url, Method = "POST", Body = "{}", UserName = "site-42", Email = "site-42", PasswordHash = "0a1b2c"
            };
            Assert.True(new SignatureProvider().IsValidSignature(request, headers["Authorization"].Substring(prefix.Length)));
        }

        /// <summary>
        /// Answers only the Environment key; every other key gets the caller's default.
        /// </summary>
        private sealed class Setting : IConfigurationManagerProvider
        {
            private readonly string _environment;
            public Setting(string environment) => _environment = environment;
            /// <summary>
            /// The cast through object lets the string come back as T; the cast throws if T is not
            /// string.
            /// </summary>
            public T GetAppSettingWithDefault<T>(string key, T defaultValue) => key == "Environment" ? (T)(object)_environment : defaultValue;
        }

        /// <summary>
        /// Hides the base class's Environment, AdminServiceUrl and SmartStyleUrl. Re-declaring
        /// IEnvironment maps the interface's members to these.
        /// </summary>
        private sealed class StubEnvironment : LocalEnvironment, IEnvironment
        {
            public const string SmartStyle = "https://smartstyle.test/fhir-api";
            public StubEnvironment(string adminServiceUrl) => AdminServiceUrl = adminServiceUrl;
            public new string Environment => "Stub";
            public new string AdminServiceUrl { get; }
            public new string SmartStyleUrl => SmartStyle;
        }
    }

    /// <summary>The install database's configuration options, practices and clock, in memory.</summary>
    internal static class InMemoryInstallRepository
    {
        /// <summary>
        /// A fixed clock, so the stored option's timestamp can be compared exactly.
        /// </summary>
        public static readonly DateTime ServerTime = new DateTime(2026, 1, 2, 3, 4, 5);

        public sealed class Store
        {
            public List<ConfigurationOption> Options { get; } = new();
            /// <summary>
            /// One practice mapping and its matching practice row, linked by practice_id P1.
            /// </summary>
            public List<NxmdPractices> NxmdPractices { get; } = new() { new NxmdPractices { enterprise_id = "E1", practice_id = "P1", nx_practice_id = Guid.NewGuid() } };
            public List<Practice> Practices { get; } = new() { new Practice { practice_id = "P1", practice_name = "Main Street", delete_ind = "N" } };
            /// <summary>
            /// Counts every add and remove made through InstallRepositoryOver.
            /// </summary>
            public int Writes { get; set; }
        }
    }

    /// <summary>
    /// An IInstallRepository over a shared Store; versions and license entries are always empty.
    /// </summary>
    internal sealed class InstallRepositoryOver : IInstallRepository
    {
        private readonly InMemoryInstallRepository.Store _store;
        public InstallRepositoryOver(InMemoryInstallRepository.Store store) => _store = store;

        public IQueryable<ConfigurationOption> GetConfigurationOptions() => _store.Options.AsQueryable();
        public IQueryable<NxmdPractices> GetNxmdPractices() => _store.NxmdPractices.AsQueryable();
        public IQueryable<Practice> GetPractices() => _store.Practices.AsQueryable();
        public IQueryable<LicenseMasterEntry> GetLicenseMasterEntry() => Enumerable.Empty<LicenseMasterEntry>().AsQueryable();
        public IQueryable<GalraNo.Api.Nexus.Common.Models.Version> GetVersions() => Enumerable.Empty<GalraNo.Api.Nexus.Common.Models.Version>().AsQueryable();
        public DateTime GetServerTime() => InMemoryInstallRepository.ServerTime;

        public void AddOrUpdateDatabaseConfigurationOption(ConfigurationOption option)
        {
            // Replaces any option with the same app, instance and key, so each such triple appears
            // at most once; tuple equality compares all three values.
            _store.Options.RemoveAll(o => (o.AppName, o.InstanceName, o.KeyName) == (option.AppName, option.InstanceName, option.KeyName));
            _store.Options.Add(option);
            _store.Writes++;
        }

        public void RemoveConfigurationOption(ConfigurationOption option)
        {
            // Removes by equality; the count grows even when nothing matched.
            _store.Options.Remove(option);
            _store.Writes++;
        }

        public void Dispose() { }
    }
}
