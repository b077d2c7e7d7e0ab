/*
 * Builds one AutoMapper configuration from every profile in the assembly that holds SiteMappings.
 * It checks that sites, clients and mobile licences map between entity and model in both
 * directions. A mobile licence also maps to and from the smaller licence model.
 */
using AutoMapper;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using GalraNo.Api.Nexus.Engines.Mappings;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part002
{
    public class MappingTests
    {
        /// <summary>
        /// Built once for the class; AddMaps scans the whole assembly, so profiles that sit beside
        /// SiteMappings are included too.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(c => c.AddMaps(typeof(SiteMappings).Assembly)).CreateMapper();

        [Fact]
        public void EntitiesAndModelsMapBothWays()
        {
            var site = new Site { SiteId = Guid.NewGuid(), ClientId = Guid.NewGuid(), ServerName = "SQL01", DatabaseName = "EHR", Enabled = true,
                CreateTimestamp = new DateTime(2024, 1, 2), ModifyTimestamp = new DateTime(2024, 2, 3), Description = "main", ActiveRelayClient = "relay1" };
            var siteModel = Mapper.Map<SiteModel>(site);
            Assert.Equivalent(site, siteModel);
            Assert.Equivalent(site, Mapper.Map<Site>(siteModel));

            var client = new ClientModel { ClientId = Guid.NewGuid(), CompanyName = "Acme", CompanyNumber = "1234", Enabled = true };
            Assert.Equivalent(client, Mapper.Map<Client>(client));
            Assert.Equivalent(client, Mapper.Map<ClientModel>(Mapper.Map<Client>(client)));

            var licence = new MobileLicense { LicenseId = Guid.NewGuid(), ClientId = Guid.NewGuid(), SiteId = Guid.NewGuid(), LicenseKey = "KEY",
                ServerName = "SQL01", DatabaseName = "EHR", ActivationDatetime = new DateTime(2024, 1, 1), ExpirationDatetime = new DateTime(2025, 1, 1), ProductId = "ApiSuite" };
            var licenceModel = Mapper.Map<MobileLicenseModel>(licence);
            // Equivalent compares the members of its first argument, so here the model, not the
            // entity, decides which members must match.
            Assert.Equivalent(licenceModel, licence);
            Assert.Equivalent(licenceModel, Mapper.Map<MobileLicense>(licenceModel));

            // LicenseModel takes its key from LicenseKey and keeps the product id, and the reverse
            // map writes both back.
            var key = Mapper.Map<LicenseModel>(licence);
            Assert.Equal("KEY", key.Key);
            Assert.Equal("ApiSuite", key.ProductId);
            var fromKey = Mapper.Map<MobileLicense>(new LicenseModel { Key = "KEY2", ProductId = "Portal" });
            Assert.Equal("KEY2", fromKey.LicenseKey);
            Assert.Equal("Portal", fromKey.ProductId);
        }
    }
}
