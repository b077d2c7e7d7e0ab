/*
 * Contract for install-time work: finding which product version to install and its gateway
 * response, choosing the folder for the new version, extracting the packages into it and
 * registering the service.
 */
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;

namespace GalraNo.Api.Nexus.Common.Installation.Managers
{
    public interface IInstallManager
    {
        /// <summary>
        /// installationDrive defaults to C:\ when the caller gives none; the verbatim string keeps
        /// the backslash literal.
        /// </summary>
        string GetPathForNewVersion(string productName, ProductVersionResponse productResponse, DatabaseConnectionComponents databaseSettings, string installationDrive = @"C:\");
        ProductVersionResponse GetProductVersionResponse(ProductVersionRequest awsGatewayRequest, string productName, ServiceType serviceType, string authKey);
        ProductVersionResponse GetProductVersionToInstall(string galraNoVersion, string siteId, string productName, string authKey);
        /// <summary>
        /// Extraction is the only member that returns a Task, so callers await it while the other
        /// members complete before returning.
        /// </summary>
        Task ExtractPackagesAndCreateDirectory(ProductVersionResponse mgmtApiResponse, string servicePath, ServiceType serviceType, CancellationToken cancellationToken, int progress);
        void InstallService(string displayName, string serviceName, string servicePath, ServiceType serviceType, string executableName, CancellationToken cancellationToken, int progress, bool isTopShelf, string arguments = "");
    }
}
