/*
 * Holds at most one TcpClient at a time, and CreateTcpClient must run before ConnectAsync. Calling
 * CreateTcpClient again disposes the previous client first. CloseTcpClient and Dispose clear the
 * field, so calling them repeatedly is harmless.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class TcpClientProvider : ITcpClientProvider
    {
        private TcpClient _tcpClient;

        public void CreateTcpClient()
        {
            CloseTcpClient();

            _tcpClient = new TcpClient();
        }

        public void CloseTcpClient()
        {
            _tcpClient?.Dispose();

            _tcpClient = null;
        }

        public Task ConnectAsync(string host, int port)
        {
            // Throws until CreateTcpClient has run, and again after CloseTcpClient or Dispose.
            if (_tcpClient == null)
                throw new Exception("the TCP client has not been opened");

            return _tcpClient.ConnectAsync(host, port);
        }

        public void Dispose()
        {
            CloseTcpClient();

            GC.SuppressFinalize(this);
        }
    }
}
