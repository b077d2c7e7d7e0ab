using System.Net;
using System.Net.Http.Json;
using GalraNo.Api.Common.Authentication;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Repository;
using GalraNo.Api.Nexus.Stubs.ManagementApi;
using StructureMap;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part001
{
    /// <summary>
    /// The patient-access login check and the enterprise service-account check, signed
    /// with the site's auth key, against the management API stand-in. The EHR database that holds
    /// the site id and auth key is replaced by its answers.
    /// </summary>
    public sealed class CloudTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets a fresh
        /// server. Port 0 is passed and every URL is read back from BaseUrl, so no test depends on
        /// a fixed port.
        /// </summary>
        private readonly RunningManagementApi _api = ManagementApiServer.Start(0);
        // The site id DatabaseEngine generates for the chosen database (SQL01, EHR) and its GCN.
        private readonly string _siteId = new SiteIdProvider().GenerateSiteId("SQL01", "EHR", 5).ToString();
        private readonly ICurrentEnvironment _environment;

        public CloudTests()
        {
            // The lambdas ignore their argument. AdminServiceUrl gets a trailing slash added to
            // BaseUrl.
            var environment = Fake<IEnvironment>.Of(("AdminServiceUrl", _ => _api.BaseUrl + "/"), ("StagingTypeEnvironment", _ => "http://localhost:5051"));
            _environment = Fake<ICurrentEnvironment>.Of(("GetCurrentEnvironment", _ => environment));
        }

        public void Dispose() => _api.Dispose();

        /// <summary>Activates the site in the stand-in, as 006's site activation does at install.</summary>
        private void ActivateSite()
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "test");
            client.DefaultRequestHeaders.Add("X-NG-Date", DateTime.UtcNow.ToString("s"));
            // The site id goes in both the query and the body. Gcn "5" matches the GCN given to
            // GenerateSiteId above.
            var response = client.PostAsJsonAsync($"{_api.BaseUrl}/api/sites/activate?id={_siteId}", new { SiteId = _siteId, Gcn = "5", ClientName = "Acme Clinic", AuthKey = "auth-key" }).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        /// <summary>
        /// The first two constructor arguments are null. The faked EHR returns one SysInfo row
        /// carrying the given gcn and no configuration options. The install data access returns the
        /// same key used at activation.
        /// </summary>
        private ServiceUserManager ServiceUserManager(int gcn) => new ServiceUserManager(null, null, Fake<ILogger>.Of(),
            FakeEhr.Over(("GetSysInfo", _ => new[] { new SysInfo { Gcn = gcn } }.AsQueryable()), ("GetConfigurationOptions", _ => new ConfigurationOption[0].AsQueryable())),
            _environment,
            new InternalAuthorization(new AuthorizationProvider(new SignatureProvider())),
            Fake<IInstallDataAccess>.Of(("GetAuthKey", _ => "auth-key")));

        private static CloudAuthorizationSigGeneratorEngine SignatureEngine(params ConfigurationOption[] options)
        {
            // Whatever options are passed become the repository's configuration options. The
            // StructureMap container hands that repository to the engine.
            var repository = Fake<IInstallerRepository>.Of(("GetConfigurationOptions", _ => options.AsQueryable()));
            return new CloudAuthorizationSigGeneratorEngine(new Container(c => c.For<IInstallerRepository>().Use(() => repository)), Fake<ILogger>.Of());
        }

        private static CloudRequestManager CloudRequestManager(params ConfigurationOption[] options) =>
            new CloudRequestManager(SignatureEngine(options), Fake<ILogger>.Of());

        /// <summary>
        /// The option is keyed by app "API", instance "CloudGateway" and key "AuthKey".
        /// </summary>
        private static ConfigurationOption AuthKey(string value) => new ConfigurationOption { AppName = "API", InstanceName = "CloudGateway", KeyName = "AuthKey", OptionValue = value };

        /// <summary>
        /// The siteId is inserted into the query as given, so the empty string in the theory below
        /// yields "siteId=" with no value.
        /// </summary>
        private string ServiceAccountUrl(string siteId) => $"{_api.BaseUrl}/service-account/validate?sharedSecretName=GalraNo_API_Suite_Manager_Developer_Portal_Keys&siteId={siteId}";

        [Fact]
        public async Task ThePatientAccessLoginIsValidatedForTheActivatedSite()
        {
            ActivateSite();

            // The site was activated with GCN 5. A manager whose EHR reports GCN 6 gets false for
            // the same login and key.
            Assert.True(await ServiceUserManager(5).GetLoginDefaults("Pat_00001_0001", "4F2A"));
            Assert.False(await ServiceUserManager(6).GetLoginDefaults("Pat_00001_0001", "4F2A"));
        }

        [Fact]
        public async Task TheEnterpriseServiceAccountIsValidatedWithTheSitesSignedRequest()
        {
            ActivateSite();

            using var response = await CloudRequestManager(AuthKey("auth-key")).GetCloudAuthorizationResponse(ServiceAccountUrl(_siteId), HttpMethod.Get, _siteId);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"IsValid\":true", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownSiteComesBackAsTheCloudsError()
        {
            var unknown = Guid.NewGuid().ToString();

            using var response = await CloudRequestManager(AuthKey("auth-key")).GetCloudAuthorizationResponse(ServiceAccountUrl(unknown), HttpMethod.Get, unknown);

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Contains("is not activated", await response.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("", "auth-key")]
        [InlineData("site", null)]
        public async Task WithoutASiteIdOrAnAuthKeyNothingIsSent(string siteId, string authKey)
        {
            var manager = authKey == null ? CloudRequestManager() : CloudRequestManager(AuthKey(authKey));

            // ThrowsAsync matches the exact type, so a subclass of Exception would fail this test.
            var error = await Assert.ThrowsAsync<Exception>(() => manager.GetCloudAuthorizationResponse(ServiceAccountUrl(siteId), HttpMethod.Get, siteId));
            Assert.Equal("Unable to generate auth headers.", error.Message);
        }

        [Fact]
        public void TheDeveloperPortalSchemaSignsWithTheSiteAndASecondsTimestamp()
        {
            var headers = SignatureEngine(AuthKey("auth-key")).GenerateAuthHeaders(ServiceAccountUrl(_siteId), "GET", _siteId);

            Assert.StartsWith($"NG-DEVELOPER Credential={_siteId}, Signature=", headers["Authorization"]);
            // The pattern allows whole seconds only: no fraction and no zone suffix.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}$", headers["X-NG-Date"]);
            Assert.Equal("API Installer", headers["X-NG-Product"]);
        }
    }
}
