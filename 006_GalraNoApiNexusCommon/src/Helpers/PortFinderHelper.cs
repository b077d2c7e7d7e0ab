/*
 * Finds the lowest local port at or above a starting port that no active TCP connection, TCP
 * listener or UDP listener is using.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace GalraNo.Api.Nexus.Common.Helpers
{
  public class PortFinderHelper : IPortFinderHelper
  {
    public int GetAvailablePort(int startingPort)
    {
      List<int> portNumbers = new List<int>();
      IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

      TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();

      portNumbers.AddRange(from n in tcpConnInfoArray where n.LocalEndPoint.Port >= startingPort select n.LocalEndPoint.Port);

      var tcpListeners = ipGlobalProperties.GetActiveTcpListeners();

      portNumbers.AddRange(from n in tcpListeners where n.Port >= startingPort select n.Port);

      var udpListeners = ipGlobalProperties.GetActiveUdpListeners();

      portNumbers.AddRange(from n in udpListeners where n.Port >= startingPort select n.Port);

      portNumbers.Sort();
      // Tries ports from startingPort up to 65533, since the bound excludes 65534. If all are
      // taken, or startingPort is 65534 or higher, 0 is returned.
      for (int port = startingPort; port < ushort.MaxValue-1; port++)
      {
        if (!portNumbers.Contains(port))
          return port;
      }
      return 0;

    }
  }
}
