/*
 * Looks up which package version a product should install by calling the management API, downloads
 * that package into a version-specific folder and hands service registration to the install
 * engine. The ProductVersionResponse links the steps: GetPathForNewVersion reads its
 * ProductVersion to build the folder, and ExtractPackagesAndCreateDirectory reads its
 * PackageDownloadUrl to fetch the file into that folder. Failed version lookups are returned
 * inside the response as a status, reason or exception rather than thrown, so callers must inspect
 * it. The shared IProgress instance receives download status messages tagged with the service
 * type.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Common.Utils;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Installation.Engines;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Validation;

namespace GalraNo.Api.Nexus.Common.Installation.Managers
{
    public class InstallManager : IInstallManager
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Receives every progress message: the initial "Downloading Package" step and each
        /// percentage update raised by the downloader.
        /// </summary>
        private readonly IProgress<ProgressReporting> _progress;
        private readonly ICurrentEnvironment _currentEnvironment;
        private readonly IInstallDataAccess _installDataAccess;
        private readonly IInstallEngine _installEngine;
        private readonly IInternalAuthorization _internalAuthorization;

        public InstallManager(ILogger logger,
            IProgress<ProgressReporting> progress,
            ICurrentEnvironment currentEnvironment,
            IInstallDataAccess installDataAccess,
            IInstallEngine installEngine, IInternalAuthorization internalAuthorization)
        {
            _logger = logger;
            _progress = progress;
            _currentEnvironment = currentEnvironment;
            _installDataAccess = installDataAccess;
            _installEngine = installEngine;
            _internalAuthorization = internalAuthorization;
        }

        /// <summary>
        /// Builds the install folder by plain string concatenation: drive, fixed ApiServices root
        /// folder, server.database instance, product, version. For example, drive D:\, escaped
        /// server SRV01, database Clinic, product Updater and version 1.2.3 give a path under D:\
        /// ending in ApiServices\SRV01.Clinic\Updater\1.2.3. No separator is inserted after the
        /// drive, so installationDrive must end in a backslash.
        /// </summary>
        public string GetPathForNewVersion(string productName, ProductVersionResponse productResponse, DatabaseConnectionComponents databaseSettings, string installationDrive = @"C:\")
        {
            Check.Argument.IsNotNullOrWhiteSpace(productName, nameof(productName));
            Check.Argument.IsNotNull(productResponse, nameof(productResponse));
            Check.Argument.IsNotNull(databaseSettings, nameof(databaseSettings));
            
            return installationDrive + @"GalraNo\ApiServices" + @"\" + databaseSettings.LicensedServerNameEscaped + "." + databaseSettings.Database + @"\" + productName + @"\" + productResponse.ProductVersion;
        }

        /// <summary>
        /// Gets the product version to install for the given request.
        /// </summary>
        /// <returns>The product version response from the manage api.</returns>
        public ProductVersionResponse GetProductVersionResponse(ProductVersionRequest awsGatewayRequest, string productName, ServiceType serviceType, string authKey)
        {
            // Only the request's version and SiteId are forwarded to the lookup; serviceType is
            // validated but not passed on.
            Check.Argument.IsNotNull(awsGatewayRequest, nameof(awsGatewayRequest));
            Check.Argument.IsNotNullOrWhiteSpace(productName, nameof(productName));
            Check.Argument.IsNotNull(serviceType, nameof(serviceType));

            _logger.Debug("Calling IInstallManager.GetProductVersionToInstall(" + awsGatewayRequest.GalraNoVersion + ", " + awsGatewayRequest.SiteId + ", " + productName + ")");
            return GetProductVersionToInstall(awsGatewayRequest.GalraNoVersion, awsGatewayRequest.SiteId, productName, authKey);
        }

        /// <summary>
        /// Get the version that should currently be installed from the manage api.
        /// </summary>
        /// <param name="galraNoVersion">Suite Manager Version</param>
        /// <param name="siteId">SiteId that was provided in the installer (or the one pre-filled due to an already installed instance of suite manager)</param>
        /// <param name="productName">The gateway product name.</param>
        /// <param name="authKey">Site auth key from the database.</param>
        /// <returns></returns>
        public ProductVersionResponse GetProductVersionToInstall(string galraNoVersion, string siteId, string productName, string authKey)
        {
            // No failure escapes this method. A non-success HTTP status fills StatusCode and
            // ReasonPhrase, and any exception, including the header failure below, fills
            // Exception. Callers must check these fields before using ProductVersion.
            try
            {
                galraNoVersion = galraNoVersion.Count(x => x.Equals('.')) > 2 ? galraNoVersion.Substring(0, galraNoVersion.LastIndexOf(".")) : galraNoVersion;

                string managementServicesEndpoint = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
                // A blank siteId falls back to the value stored in the install database.
                if (string.IsNullOrWhiteSpace(siteId))
                {
                    siteId = _installDataAccess.GetSiteId();
                }

                //Build Get Version Url
                var url = UrlUtility.Combine(managementServicesEndpoint, "pools/product/upgrade?" +
                                                           "siteId=" + siteId +
                                                           "&ehrVersion=" + galraNoVersion +
                                                           "&productName=" + productName +
                                                           "&fallbackToGlobal=true");

                // A blank authKey is also read from the install database. If that value is still
                // blank, an error is logged and header generation goes ahead with it.
                if (string.IsNullOrWhiteSpace(authKey))
                {
                    authKey = _installDataAccess.GetAuthKey();
                    if (string.IsNullOrWhiteSpace(authKey))
                    {
                        _logger.Error("Unable to get auth key from client Db");
                    }

                    _logger.Debug("Got the auth key for the site id " + siteId);
                }

                // Headers are generated from this url, site, key and the GET method. A null result
                // becomes an exception, which the general catch below turns into a response with
                // Exception set.
                var headers = _internalAuthorization.GenerateInternalAuthHeaders(url, siteId, authKey, "", "Suite Manager", HttpMethod.Get);
                if (headers == null)
                {
                    throw new Exception("Unable to generate auth headers making Update service not being able to get the service versions to install.");
                }

                _logger.Debug("Calling Version route " + url);
                // A new client is created for each lookup, so the generated headers are added to
                // the default headers of this client only.
                using (var client = new HttpClient())
                {
                    foreach (var header in headers)
                    {
                        client.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }

                    _logger.Info("Calling mgmt api product upgrade route " + url);
                    // Blocking on .Result wraps transport failures in an AggregateException, which
                    // the first catch below handles.
                    using (HttpResponseMessage response = client.GetAsync(url).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The body is deserialized as-is with Newtonsoft.Json; the logged
                            // ProductName and ProductVersion come straight from it.
                            var mgmtAPiResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ProductVersionResponse>(response.Content.ReadAsStringAsync().Result);

                            _logger.Info("Latest Version for " + mgmtAPiResponse.ProductName + " is " + mgmtAPiResponse.ProductVersion);
                            return mgmtAPiResponse;
                        }
                        _logger.Error(string.Format("Response was {0} {1}", response.StatusCode, response.ReasonPhrase));
                        return new ProductVersionResponse {StatusCode = response.StatusCode, ReasonPhrase = response.ReasonPhrase};
                    }
                }
            }
            catch (AggregateException aggregateException)
            {
                // Each inner exception is logged separately, so the underlying HTTP or socket
                // error is recorded and not only the wrapper.
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    _logger.Error(innerException);
                }

                return new ProductVersionResponse { Exception = aggregateException };
            }
            catch (Exception e)
            {
                // Only the message is logged here; the full exception goes back to the caller in
                // the response.
                _logger.Error(e.Message);
                return new ProductVersionResponse { Exception = e };
            }
        }

        /// <summary>
        /// Requires a non-blank ProductVersion on the response, then delegates to DownloadPackage,
        /// which creates servicePath and downloads PackageDownloadUrl into it. The progress value
        /// passes through unchanged and must be greater than zero.
        /// </summary>
        public async Task ExtractPackagesAndCreateDirectory(ProductVersionResponse mgmtApiResponse, string servicePath, ServiceType serviceType, CancellationToken cancellationToken, int progress)
        {
            Check.Argument.IsNotNull(mgmtApiResponse, nameof(mgmtApiResponse));
            Check.Argument.IsNotNullOrWhiteSpace(servicePath, nameof(servicePath));
            Check.Argument.IsNotNull(serviceType, nameof(serviceType));

            _logger.Debug("Calling IInstallServicesManager.ExtractPackagesAndCreateDirectory(" + servicePath + ", " + mgmtApiResponse.PackageDownloadUrl);

            if (string.IsNullOrWhiteSpace(mgmtApiResponse.ProductVersion))
            {
                throw new ArgumentException("ProductVersion");
            }

            await DownloadPackage(servicePath, mgmtApiResponse.PackageDownloadUrl, serviceType, cancellationToken, progress);
        }

        /// <summary>
        /// Creates the folder (an existing folder is no error) and reports the starting step. It
        /// then runs the download through InstallDownloader, relaying each of its progress events
        /// to the shared reporter.
        /// </summary>
        private async Task DownloadPackage(string directoryPath, string zipFileUrl, ServiceType serviceType, CancellationToken cancellationToken, int progress)
        {
            Check.Argument.IsNotNullOrWhiteSpace(directoryPath, nameof(directoryPath));
            Check.Argument.IsNotNullOrWhiteSpace(zipFileUrl, nameof(zipFileUrl));
            Check.Argument.IsGreaterThanZero(progress, nameof(progress));
            Check.Argument.IsNotNull(serviceType, nameof(serviceType));

            System.IO.Directory.CreateDirectory(directoryPath);

            _progress.Report(new ProgressReporting(progress, "Downloading Package", serviceType));

            var urlSegmentIndex = zipFileUrl.LastIndexOf("/", StringComparison.Ordinal) + 1;
            var zipFileName = zipFileUrl.Substring(urlSegmentIndex, zipFileUrl.Length - urlSegmentIndex);

            using (var client = new InstallDownloader(_progress))
            {
                // Byte counts are shown in MB by dividing by 1048576 (1024 × 1024), so 5242880
                // bytes reads as 5.00 MB. The total size is nullable: when it is null, the
                // null-conditional call yields null and the total prints as blank. Each report
                // reuses the same progress value; only the message changes.
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                    _progress.Report(new ProgressReporting(progress, "Downloading package: " + progressPercentage + "% (" + (totalBytesDownloaded / 1048576.0).ToString("F") + " MB / " + (totalFileSize / 1048576.0)?.ToString("F") + " MB) ", serviceType));

                // The file is saved as directoryPath joined with zipFileName. The downloader is
                // disposed only after the awaited download finishes.
                await client.StartDownload(System.IO.Path.Combine(directoryPath, zipFileName), zipFileUrl, directoryPath, serviceType, cancellationToken, progress);
            }
        }

        /// <summary>
        /// Installs the service specified in the install steps context
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="serviceName">Service Name</param>
        /// <param name="servicePath">Service path/directory</param>
        /// <param name="serviceType"></param>
        /// <param name="executableName"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="progress"></param>
        /// <param name="isTopShelf"></param>
        public void InstallService(string displayName, string serviceName, string servicePath, ServiceType serviceType, string executableName, CancellationToken cancellationToken, int progress, bool isTopShelf, string arguments = "")
        {
            Check.Argument.IsNotNullOrWhiteSpace(displayName, nameof(displayName));
            Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));
            Check.Argument.IsNotNullOrWhiteSpace(servicePath, nameof(servicePath));
            Check.Argument.IsNotNullOrWhiteSpace(executableName, nameof(executableName));
            Check.Argument.IsNotNull(serviceType, nameof(serviceType));

            _logger.Debug("Calling IInstallServicesManager.InstallService(" + System.IO.Path.Combine(servicePath, executableName) + ", " + serviceName + ", true)");

            // The executable path is servicePath joined with executableName. isTopShelf,
            // serviceType, progress and arguments reach the engine unchanged.
            _installEngine.InstallService(System.IO.Path.Combine(servicePath, executableName), serviceName, displayName, isTopShelf, serviceType, progress, arguments);
        }
    }
}
