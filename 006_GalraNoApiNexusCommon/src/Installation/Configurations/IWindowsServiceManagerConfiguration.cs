/*
 * Contract for a Windows service's name pair and a factory that builds a new configuration from
 * instance, gateway product, version and site; the shown implementation returns a fresh object and
 * leaves its own properties untouched.
 */
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.Configurations
{
    public interface IWindowsServiceManagerConfiguration
    {
        string ServiceName { get; }
        string DisplayName { get; }

        WindowsServiceManagerConfiguration CreateServiceManagerConfiguration(string instanceName, string gatewayProductName, string productVersion, string siteId);
    }
}
