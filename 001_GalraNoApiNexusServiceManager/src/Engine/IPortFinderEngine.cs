/*
 * Given a starting port, returns a port number judged to be available.
 */
using System.Net.NetworkInformation;
using GalraNo.Api.Nexus.ServiceManager.Helpers;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IPortFinderEngine
    {
        int GetAvailablePort(int startingPort);
    }
}
