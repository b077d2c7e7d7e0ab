using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Models;
using System.Threading;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface IPackageManager
    {
        /// <summary>
        /// Downloads and extracts Installer Packages into a specified directory
        /// </summary>
        /// <param name="mgmtApiResponse">Product Version Response</param>
        /// <param name="servicePath">Directory to extract files to</param>
        /// <param name="serviceType">Service type as defined by common.enums</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="progress">Progress</param>
        void ExtractPackagesAndCreateDirectory(ProductVersionResponse mgmtApiResponse, string servicePath,
            ServiceType serviceType, CancellationToken cancellationToken, int progress);
    }
}
