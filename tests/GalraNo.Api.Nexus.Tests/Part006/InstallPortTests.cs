/*
 * Checks that the free port finder passes over a port held by a live listener and returns a higher
 * one.
 */
using System.Net;
using System.Net.Sockets;
using GalraNo.Api.Nexus.Common.Helpers;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>The free port finder, whose port goes into the services' ApiListenPort.</summary>
    public class InstallPortTests
    {
        [Fact]
        public void APortInUseIsPassedOver()
        {
            // Port 0 lets the system pick a free loopback port. The listener holds it until the
            // finally block stops it, even if the assertion fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;

                Assert.True(new PortFinderHelper().GetAvailablePort(port) > port);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
