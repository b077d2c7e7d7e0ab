/*
 * Wraps each installed Windows service in its own ServiceControllerProvider, and each wrapper owns
 * and disposes its controller.
 */
using System.Linq;
using System.ServiceProcess;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class ServiceControllersProvider : IServiceControllersProvider
    {
        public IServiceControllerProvider[] GetServices()
        {
            return ServiceController.GetServices().Select(s => new ServiceControllerProvider(s)).ToArray();
        }
    }
}
