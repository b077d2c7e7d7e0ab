/*
 * TCP client lifetime: create the client, connect asynchronously to a host and port, then close
 * it.
 */
using System;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface ITcpClientProvider : IDisposable
    {
        void CreateTcpClient();
        void CloseTcpClient();
        Task ConnectAsync(string host, int port);
    }
}
