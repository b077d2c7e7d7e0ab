/*
 * Finds the Windows services that belong to this installation and reports on them. Installed
 * services come from the service controller provider and are matched by display name against a
 * pattern built from an escaped licensed server name, a database name and a gateway product name.
 * The server and database come either from the API database settings of the cached instance or
 * from the caller. From a match the engine can return a controller, the install directory read
 * from the registry ImagePath, and a version taken from that directory's last segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.Validation;
using GalraNo.Api.Nexus.ServiceManager.Clients;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class ServiceInformationEngine : IServiceInformationEngine
    {
        private readonly ISettingsFactory _settingsFactory;
        private readonly ILogger _logger;
        private readonly IVolatileCache _volatileCache;
        private readonly IDatabaseEngine _databaseEngine;
        private readonly IMgmtApiClient _mgmtApiClient;
        private readonly IServiceControllerProvider _serviceControllerProvider;

        public ServiceInformationEngine(ISettingsFactory settingsFactory, ILogger logger, IVolatileCache volatileCache, IDatabaseEngine databaseEngine, IMgmtApiClient mgmtApiClient, IServiceControllerProvider serviceControllerProvider)
        {
            _settingsFactory = settingsFactory;
            _logger = logger;
            _volatileCache = volatileCache;
            _databaseEngine = databaseEngine;
            _mgmtApiClient = mgmtApiClient;
            _serviceControllerProvider = serviceControllerProvider;
        }

        /// <summary>
        /// Returns whatever the provider yields for the name; a blank name makes the argument check
        /// throw.
        /// </summary>
        public ServiceController GetServiceController(string serviceName)
        {
            Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));

            return _serviceControllerProvider.GetService(serviceName);
        }

        /// <summary>
        /// Resolves a gateway product name to its installed service by display name, then looks up
        /// the controller by that service's Name. Returns null when no installed service matches.
        /// </summary>
        public ServiceController GetServiceControllerWithGatewayName(string gatewayName)
        {
            var serviceInfo = GetServiceInformation(gatewayName);
            if (serviceInfo == null)
            {
                return null;
            }

            return GetServiceController(serviceInfo.Name);
        }

        /// <summary>
        /// Skips legacy services and those whose database version is not compatible. Returns false
        /// at the first remaining service with no matching installed service, so an empty or fully
        /// skipped list returns true.
        /// </summary>
        public bool CheckIfAllServicesExist(IEnumerable<IGalraNoService> galraNoServices)
        {
            var setting = _settingsFactory.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
            var password = _volatileCache.Get<SecureString>(setting).Copy();
            var allServices = LoadServices();
            foreach (var service in galraNoServices.Where(x => !x.IsLegacyService))
            {
                if (!_databaseEngine.CheckIfDatabaseVersionIsCompatible(service, setting))
                {
                    continue;
                }

                if (FindService(allServices, setting.LicensedServerNameEscaped, setting.Database, service.GatewayProductName, password) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Matches against the server and database from the cached instance's settings and returns
        /// null when no display name fits.
        /// </summary>
        public ServiceInfo GetServiceInformation(string gatewayName)
        {
            Check.Argument.IsNotNullOrWhiteSpace(gatewayName, nameof(gatewayName));
            var allServices = LoadServices();
            var apiDatabaseSettings = _settingsFactory.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
            var password = _volatileCache.Get<SecureString>(apiDatabaseSettings).Copy();

            return FindService(allServices, apiDatabaseSettings.LicensedServerNameEscaped, apiDatabaseSettings.Database, gatewayName, password);
        }

        /// <summary>
        /// Returns the first service, in provider order, whose display name has the server, any one
        /// character, the database, a space, the gateway name, a space and a dotted version,
        /// ignoring case. For example, server SRV, database Db1 and gateway Gw match "SRV.Db1 Gw
        /// 2.1.0". The database and gateway names go into the pattern as given.
        /// </summary>
        private ServiceInfo FindService(List<ServiceInfo> services, string licensedServerNameEscaped, string database, string gatewayName, SecureString password)
            => services.FirstOrDefault(a => Regex.IsMatch(a.DisplayName, $@"\b{licensedServerNameEscaped}.{database}\b \b{gatewayName}\b [\d.]+", RegexOptions.IgnoreCase));

        /// <summary>
        /// Asks the management service which product version to install for this GalraNo version
        /// and site.
        /// </summary>
        public async Task<string> GetVersion(string gatewayProductName)
        {
            Check.Argument.IsNotNullOrWhiteSpace(gatewayProductName, nameof(gatewayProductName));
            var galraNoVersion = _databaseEngine.GetGalraNoVersion();

            var siteId = _databaseEngine.GetSiteId();
            // A blank site id stops the call before the management API is contacted.
            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new ArgumentNullException("siteId was found to be empty or null");
            }

            var mgmtApiResponse = await _mgmtApiClient.GetProductVersionToInstall(galraNoVersion, siteId, gatewayProductName).ConfigureAwait(false);
            // A response without a package download URL counts as no installable version; the
            // status, reason and exception, if any, go into the thrown message.
            if (mgmtApiResponse == null || string.IsNullOrWhiteSpace(mgmtApiResponse.PackageDownloadUrl))
            {
                throw new Exception($"Cannot find a version of {gatewayProductName} to install. Response code was:{mgmtApiResponse?.StatusCode}.Reason phrase: {mgmtApiResponse?.ReasonPhrase}. Exception: {mgmtApiResponse?.Exception}");
            }

            return mgmtApiResponse.ProductVersion;
        }

        /// <summary>
        /// Applies the same match as GetServiceInformation, but to a caller-supplied service list,
        /// server and database instead of the cached settings. A blank service name, server or
        /// database makes the argument checks throw.
        /// </summary>
        public ServiceInfo CreateServiceInfoWithoutCache(string serviceName, List<ServiceInfo> services, string licensedServerNameEscaped, string database, SecureString password)
        {
            Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));
            Check.Argument.IsNotNullOrWhiteSpace(licensedServerNameEscaped, nameof(licensedServerNameEscaped));
            Check.Argument.IsNotNullOrWhiteSpace(database, nameof(database));

            return FindService(services, licensedServerNameEscaped, database, serviceName, password);
        }

        /// <summary>
        /// Returns the folder holding the service executable, or an empty string when no ImagePath
        /// is found. For example, C:\Svc\Gw\1.2.0\Gw.exe gives C:\Svc\Gw\1.2.0.
        /// </summary>
        public string GetServiceDirectory(ServiceInfo serviceInfo)
        {
            Check.Argument.IsNotNull(serviceInfo, nameof(serviceInfo));
            var serviceDirectory = string.Empty;
            var executableLocation = DetermineExecutableLocationOfService(serviceInfo.Name);
            if (!string.IsNullOrWhiteSpace(executableLocation))
            {
                serviceDirectory = System.IO.Directory.GetParent(executableLocation).ToString();
            }

            return serviceDirectory;
        }

        /// <summary>
        /// Treats the last backslash-separated segment as the version, so C:\Svc\Gw\1.2.0 gives
        /// 1.2.0. A path without a backslash, or one ending in a backslash, gives an empty string.
        /// </summary>
        public string GetServiceVersion(string parentDirectory)
        {
            Check.Argument.IsNotNullOrWhiteSpace(parentDirectory, nameof(parentDirectory));
            var lastIndexOfFileSeparator = parentDirectory.LastIndexOf("\\", StringComparison.Ordinal);
            return lastIndexOfFileSeparator != -1 ? parentDirectory.Substring(lastIndexOfFileSeparator + 1) : string.Empty;
        }

        public List<ServiceInfo> LoadServices() => _serviceControllerProvider.GetServiceInfo();

        /// <summary>
        /// Reads ImagePath under the service's registry key and keeps only the executable path,
        /// dropping any arguments. The result is null or empty when the key or value is absent.
        /// </summary>
        private string DetermineExecutableLocationOfService(string serviceName)
        {
            var executablePath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\" + serviceName, "ImagePath", string.Empty);
            if (!string.IsNullOrWhiteSpace(executablePath))
            {
                // A quoted path ends at its closing quote, so "C:\Program Files\Gw\Gw.exe" -run
                // gives C:\Program Files\Gw\Gw.exe. An unquoted path, or one with no closing
                // quote, is cut at the first space and stripped of quotes.
                var closingQuoteIndex = executablePath.StartsWith("\"") ? executablePath.IndexOf('"', 1) : -1;
                executablePath = closingQuoteIndex > 0
                    ? executablePath.Substring(1, closingQuoteIndex - 1)
                    : executablePath.Split(' ')[0].Trim('"');
            }

            return executablePath;
        }

        public ServiceController CheckIfServiceExists(string serviceName)
        {
            Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));

            return _serviceControllerProvider.GetService(serviceName);
        }

        /// <summary>
        /// Unlike CheckIfAllServicesExist, returns true as soon as any non-legacy service has a
        /// matching installed service, using the given server and database. A blank escaped server
        /// name, database or gateway name makes the argument check throw.
        /// </summary>
        public bool CheckIfServicesAreInstalledLocally(string serverName, string database, SecureString password, IEnumerable<IGalraNoService> galraNoServices)
        {
            _logger.Debug("Calling IServiceInformationManager.LoadServices()");
            var allServices = LoadServices();
            var licensedServerNameEscaped = ServerNameHelper.GetLicensedServerNameEscaped(serverName);
            foreach (IGalraNoService nxgService in galraNoServices.Where(x => !x.IsLegacyService))
            {
                if (!string.IsNullOrWhiteSpace(CreateServiceInfoWithoutCache(nxgService.GatewayProductName, allServices, licensedServerNameEscaped, database, password)?.Name))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
