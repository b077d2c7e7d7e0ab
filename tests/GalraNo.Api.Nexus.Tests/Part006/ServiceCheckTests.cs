/*
 * Checks that a settings list read through its custom converter survives a JSON round trip. An
 * array under one key gives one entry per element, and a null value still gives one entry.
 */
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using Newtonsoft.Json;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>The ServiceChecks.json settings list, read and written by its converter.</summary>
    public class ServiceCheckTests
    {
        [Fact]
        public void ASettingsListWithAnArrayIsWrittenBackAndReadAgain()
        {
            // Populate makes properties missing from the JSON take their declared defaults when
            // read.
            var settings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate };
            settings.Converters.Add(new ServiceCheckSettingListConverter());
            var read = JsonConvert.DeserializeObject<ServiceCheckSettingList>("{\"DiskSpaceCheck\":[{\"Interval\":60},{\"Interval\":120}],\"CpuCheck\":null}", settings);

            var written = JsonConvert.SerializeObject(read, settings);

            Assert.Equal(read, JsonConvert.DeserializeObject<ServiceCheckSettingList>(written, settings));
            Assert.Equal(new[] { "DiskSpaceCheck", "DiskSpaceCheck", "CpuCheck" }, read.Select(s => s.Name));
        }
    }
}
