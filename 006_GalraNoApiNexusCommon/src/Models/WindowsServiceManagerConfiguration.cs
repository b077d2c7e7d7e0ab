using GalraNo.Api.Nexus.Common.Installation.Configurations;

namespace GalraNo.Api.Nexus.Common.Models
{
    /// <summary>
    /// The Windows service's names. ServiceName is "{SERVER.db} {gateway} {version}", the form that
    /// ServiceInformationHelper finds by Name; DisplayName is "GalraNo [{SERVER.db} {gateway}
    /// {version}]", the form that 001 finds and lists by DisplayName.
    /// </summary>
    public class WindowsServiceManagerConfiguration : IWindowsServiceManagerConfiguration
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }

        public WindowsServiceManagerConfiguration CreateServiceManagerConfiguration(string instanceName, string gatewayProductName, string productVersion, string siteId)
        {
            var name = $"{instanceName} {gatewayProductName} {productVersion}";

            return new WindowsServiceManagerConfiguration { ServiceName = name, DisplayName = $"GalraNo [{name}]" };
        }
    }
}
