/*
 * Lists the local endpoints that have active TCP listeners.
 */
using System.Net;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IIPGlobalPropertiesProvider
    {
        IPEndPoint[] GetActiveTcpListeners();
    }
}
