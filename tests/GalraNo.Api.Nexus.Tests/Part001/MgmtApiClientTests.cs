/*
 * Runs the management API client against a local server started per test on a port the system
 * chooses. The tests check the one-time-code round trip, the server's UTC time and how failed
 * calls come back.
 */
using GalraNo.Api.Common.Authentication;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.ServiceManager.Clients;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.Stubs.ManagementApi;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part001
{
    public class MgmtApiClientTests
    {
        /// <summary>
        /// The environment supplies only the admin service URL, and requests are signed by the real
        /// internal authorization.
        /// </summary>
        private static MgmtApiClient ClientFor(string adminServiceUrl)
        {
            var environment = Fake<IEnvironment>.Of(("AdminServiceUrl", _ => adminServiceUrl));
            return new MgmtApiClient(Fake<ILogger>.Of(), null,
                new InternalAuthorization(new AuthorizationProvider(new SignatureProvider())),
                Fake<ICurrentEnvironment>.Of(("GetCurrentEnvironment", _ => environment)));
        }

        [Theory]
        [InlineData("admin@clinic.example")]
        [InlineData("first.last+api&team@clinic.example")]
        public async Task SendsAndVerifiesTheOneTimeCodeAndReadsTheUtcTime(string email)
        {
            using var api = ManagementApiServer.Start(0);
            var client = ClientFor(api.BaseUrl);

            Assert.True(await client.SendOTP(email));
            var otp = ManagementApiServer.GetLastOtp(email, api.Port);
            // The wrong code is chosen to differ from the real one, so the refusal can't be a
            // chance match.
            Assert.False(await client.VerifyOTP(email, otp == "000000" ? "111111" : "000000"));
            Assert.True(await client.VerifyOTP(email, otp));

            Assert.InRange((await client.GetUtcTime()).Value, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
        }

        [Fact]
        public async Task ARefusedOrUnansweredCallGivesNoResult()
        {
            using var api = ManagementApiServer.Start(0);

            Assert.False(await ClientFor(api.BaseUrl).SendOTP("not-an-address"));
            // A path with nothing behind it gives null rather than throwing.
            Assert.Null(await ClientFor(api.BaseUrl + "/missing").GetUtcTime());
        }
    }
}
