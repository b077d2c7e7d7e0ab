/*
 * Gets the machine's IPGlobalProperties once at construction and, on each call, returns the local
 * endpoints currently listening for TCP connections.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class IPGlobalPropertiesProvider : IIPGlobalPropertiesProvider
    {
        private readonly IPGlobalProperties _ipGlobalProperties;

        public IPGlobalPropertiesProvider()
        {
            _ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
        }
        public IPEndPoint[] GetActiveTcpListeners()
        {
            return _ipGlobalProperties?.GetActiveTcpListeners();
        }
    }
}
