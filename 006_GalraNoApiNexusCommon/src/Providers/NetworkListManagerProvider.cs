/*
 * Reports whether Windows sees an internet connection, read from NetworkListManager on every
 * access.
 */
using Microsoft.WindowsAPICodePack.Net;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class NetworkListManagerProvider : INetworkListManagerProvider
    {
        public bool IsConnectedToInternet => NetworkListManager.IsConnectedToInternet;
    }
}
