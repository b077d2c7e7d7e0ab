using GalraNo.Api.Nexus.Common.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// Install services engine
    /// </summary>
    public interface IInstallServicesEngine
    {
        /// <summary>
        /// Install a service with specified arguments
        /// </summary>
        void InstallService(string servicePath, string serviceName, string displayName, bool isTopShelf,
            ServiceType serviceType, int progress, string additionalArguments = "");

        /// <summary>
        /// Finish installation by running the installed service
        /// </summary>
        void RunService(string serviceName);

        /// <summary>
        /// Download the API installer
        /// </summary>
        Task DownloadPackage(string directoryPath, string zipFileUrl, ServiceType serviceType,
            CancellationToken cancellationToken, int progress);

        /// <summary>
        /// Updates App Config
        /// </summary>
        void EditServiceConfig(string serviceName, string domainName, string userName, string password);
    }
}
