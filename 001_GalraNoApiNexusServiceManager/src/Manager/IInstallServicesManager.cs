/*
 * Installs one service from its display name, service name, path, type, executable name,
 * cancellation source, progress value and TopShelf flag, with optional extra arguments. It also
 * edits a service's configuration with a domain, user name and password.
 */
using GalraNo.Api.Nexus.Common.Enums;
using System.Threading;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface IInstallServicesManager
    {
        /// <summary>
        /// Install services manager
        /// </summary>
        void InstallService(string displayName, string serviceName, string servicePath,
            ServiceType serviceType, string executableName, CancellationTokenSource cancellationTokenSource,
            int progress, bool isTopShelf, string arguments = "");

        /// <summary>
        /// Update services manager
        /// </summary>
        void EditServiceConfig(string serviceName, string domainName, string userName, string password);
    }
}
