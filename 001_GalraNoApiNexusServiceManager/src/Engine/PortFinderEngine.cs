/*
 * Finds the first local port at or above a starting value that no active TCP connection, TCP
 * listener or UDP listener is using. It collects every in-use port from those three sources, then
 * scans upward from the start.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class PortFinderEngine : IPortFinderEngine
    {
        public int GetAvailablePort(int startingPort)
        {
            List<int> usedPorts = new List<int>();

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

            //getActive TCP Connections
            TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();
            usedPorts.AddRange(from n in connections
                               where n.LocalEndPoint.Port >= startingPort
                               select n.LocalEndPoint.Port);

            //getActive tcp Listen
            IPEndPoint[] endPoints = properties.GetActiveTcpListeners();
            usedPorts.AddRange(from n in endPoints
                               where n.Port >= startingPort
                               select n.Port);

            //getActive udp listen

            endPoints = properties.GetActiveUdpListeners();
            usedPorts.AddRange(from n in endPoints
                               where n.Port >= startingPort
                               select n.Port);

            usedPorts.Sort();

            // The scan stops before 65534, so 65533 is the highest port it can return, and 0 means
            // none was free. For example, with 5000 and 5001 in use and startingPort 5000, it
            // returns 5002.
            for (int i = startingPort; i < ushort.MaxValue - 1; i++)
                if (!usedPorts.Contains(i))
                    return i;

            return 0;
        }
    }
}
