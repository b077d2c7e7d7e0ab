/*
 * CurrentEnvironment picks one of the given IEnvironment instances by reading the Environment app
 * setting through IConfigurationManagerProvider. With no setting, Production is chosen. A value
 * equal to a class name picks that class, and an unknown value gives null. Setting is a fake
 * provider that answers only that key.
 */
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Providers;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>The environment chosen by the Environment appSetting.</summary>
    public class EnvironmentTests
    {
        private static readonly IEnvironment[] All = { new Development(), new Production(), new Staging(), new Staging2(), new LocalEnvironment() };

        [Fact]
        public void WithoutTheSettingProductionIsChosen()
        {
            // The real provider reads the test configuration, which is expected to have no
            // Environment setting.
            var current = new CurrentEnvironment(new ConfigurationManagerProvider(), All).GetCurrentEnvironment();

            Assert.IsType<Production>(current);
            // The admin service URL checked here belongs to Production.
            Assert.Equal("https://mgmt.api.vendor.example/", current.AdminServiceUrl);
        }

        [Theory]
        [InlineData("LocalEnvironment", typeof(LocalEnvironment))]
        [InlineData("Nowhere", null)]
        public void TheSettingNamesTheEnvironmentByItsClassName(string setting, Type expected)
        {
            var current = new CurrentEnvironment(new Setting(setting), All).GetCurrentEnvironment();

            // ?. lets the unknown name's null result compare equal to the null expected type.
            Assert.Equal(expected, current?.GetType());
        }

        private sealed class Setting : IConfigurationManagerProvider
        {
            private readonly string _value;
            public Setting(string value) => _value = value;
            /// <summary>
            /// Only the Environment key returns the supplied value, cast through object to T; any
            /// other key gets the caller's default.
            /// </summary>
            public T GetAppSettingWithDefault<T>(string key, T defaultValue) => key == "Environment" ? (T)(object)_value : defaultValue;
        }
    }
}
