/*
 * Passes service installation and service logon changes to IInstallServicesEngine, logging each
 * call at debug level. The password is left out of the log line.
 */
using System.IO;
using System.Threading;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public class InstallServicesManager : IInstallServicesManager
    {
        private readonly IInstallServicesEngine _installServicesEngine;
        private readonly ILogger _logger;

        public InstallServicesManager(IInstallServicesEngine installServicesEngine, ILogger logger)
        {
            _installServicesEngine = installServicesEngine;
            _logger = logger;
        }

        /// <summary>
        /// Registers the executable in servicePath as a service and starts it, unless the install
        /// was cancelled first.
        /// </summary>
        public void InstallService(string displayName, string serviceName, string servicePath, ServiceType serviceType,
            string executableName, CancellationTokenSource cancellationTokenSource, int progress, bool isTopShelf,
            string arguments = "")
        {
            // Throws OperationCanceledException before the engine is called, so a cancelled
            // install registers nothing. Cancellation after this point does not stop the engine
            // call.
            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            // The engine gets a full path joined from the folder and the file name. Progress and
            // arguments are passed through unchanged.
            var executablePath = Path.Combine(servicePath, executableName);
            _logger.Debug($"Calling IInstallServicesEngine.InstallService({executablePath}, {serviceName}, {displayName}, {isTopShelf}, {serviceType})");
            _installServicesEngine.InstallService(executablePath, serviceName, displayName, isTopShelf, serviceType, progress, arguments);
        }

        public void EditServiceConfig(string serviceName, string domainName, string userName, string password)
        {
            _logger.Debug($"Calling IInstallServicesEngine.EditServiceConfig({serviceName}, {domainName}, {userName})");
            _installServicesEngine.EditServiceConfig(serviceName, domainName, userName, password);
        }
    }
}
