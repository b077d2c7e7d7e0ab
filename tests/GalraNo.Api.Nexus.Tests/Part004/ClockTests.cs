/*
 * Exercises the time source calibrated against the management API, using an in-process stub server
 * started on port 0 so that a free port is picked. Config is a minimal environment configuration
 * that carries only the API URL. Clock subclasses the source to expose its protected raw read. One
 * test expects both the raw source time and GetUtcTime to be within five seconds of local UTC. The
 * other points at a missing path and expects the raw read to throw while GetUtcTime stays within a
 * second of local time.
 */
using System.Net;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.DateTimes;
using GalraNo.Api.Common.Utils;
using GalraNo.Api.Nexus.Stubs.ManagementApi;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part004
{
    public class ClockTests
    {
        private class Config : IEnvironmentConfigManager
        {
            public string MgmtApiUrl { get; set; }
        }

        /// <summary>
        /// The subclass exists only to reach the protected GetSourceUtcTime.
        /// </summary>
        private class Clock : ManagementApiCalibratedDateTimeSource
        {
            public Clock(string url) : base(new Config { MgmtApiUrl = url }, new HttpProvider()) { }
            public DateTime Source() => GetSourceUtcTime();
        }

        [Fact]
        public void CalibratesAgainstTheManagementApi()
        {
            using var api = ManagementApiServer.Start(0);
            using var clock = new Clock(api.BaseUrl);

            Assert.InRange(clock.Source(), DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
            Assert.InRange(clock.GetUtcTime(), DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
        }

        [Fact]
        public void AnUnansweredSourceThrowsAndTheLocalTimeStands()
        {
            using var api = ManagementApiServer.Start(0);
            using var clock = new Clock(api.BaseUrl + "/missing");

            // Assert.Throws requires exactly Exception, so a derived exception type would fail
            // this check.
            Assert.Throws<Exception>(() => clock.Source());
            // The window is tighter than in the first test because a failed calibration is
            // expected to leave GetUtcTime on local time.
            Assert.InRange(clock.GetUtcTime(), DateTime.UtcNow.AddSeconds(-1), DateTime.UtcNow.AddSeconds(1));
        }
    }
}
