/*
 * Removes an installed Windows service in escalating steps. It stops the service, asks the
 * uninstall engine to remove it, deletes its registration with sc.exe if it is still listed, and
 * kills its process if the name has not disappeared within a minute. Failures in the first two
 * steps are logged and the sequence continues, so the later steps act as fallbacks. The service
 * list from IServiceInformationHelper is the signal for whether removal has taken effect.
 * KillProcess and CleanUpDirectory are thin logging wrappers around the engine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Installation.Engines;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Helpers;

namespace GalraNo.Api.Nexus.Common.Installation.Managers
{
    public class UninstallManager : IUninstallManager
    {
        private readonly ILogger _logger;
        private readonly IServiceInformationHelper _serviceInformationHelper;
        private readonly IUninstallEngine _uninstallEngine;
        private readonly IEnumerable<IGalraNoService> _galraNoServices;

        public UninstallManager(ILogger logger,
            IServiceInformationHelper serviceInformationHelper,
            IUninstallEngine uninstallEngine,
            IEnumerable<IGalraNoService> galraNoServices)
        {
            _logger = logger;
            _serviceInformationHelper = serviceInformationHelper;
            _uninstallEngine = uninstallEngine;
            _galraNoServices = galraNoServices;
        }

        /// <summary>
        /// Uninstalls the service specified in the passed context
        /// </summary>
        /// <param name="installContext"></param>
        public void UninstallService(InstallStepsContext installContext, bool isTopShelf, string serviceName, string arguments)
        {
            // The executable path and process name come from the context, while the Windows
            // service name comes from the serviceName argument.
            string servicePath = installContext.ServicePath;
            string executableName = installContext.Service.ExecutableName;

            try
            {
                // Stopping waits up to three minutes for the Stopped state. Any failure, such as a
                // service that is not running or not installed, is logged and the uninstall still
                // proceeds.
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(3));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error trying to stop the service. : Exception : " + ex.Message);
            }

            // Joined with a literal backslash, so C:\svc plus Host.exe gives C:\svc\Host.exe.
            string servicePathForUninstall = servicePath + "\\" + executableName;

            try
            {
                _logger.Debug($"Calling IUninstallServicesEngine.UninstallService({serviceName}, {servicePath}, {isTopShelf}, {arguments})");
                _uninstallEngine.UninstallService(serviceName, servicePathForUninstall, isTopShelf, arguments);
            }
            catch (Exception ex)
            {
                _logger.Error("Could Not Uninstall Regularly. Proceeding To Delete Service Name From Service Manager (Services.Msc). Exception: " + ex.Message);
            }

            //Remove service name from service manager
            if (_serviceInformationHelper.GetServices().Any(a => a.Name == serviceName))
            {
                // Quoting the name lets a name with spaces reach sc.exe as one argument. This step
                // runs only while a service with exactly this name is still listed.
                _uninstallEngine.DeleteService("sc.exe", "delete \"" + serviceName + "\"");
            }

            //Ensures process is killed if service is no longer active but isn't released.
            if (!WaitForServiceToRelieveResources(serviceName))
            {
                // Uses the context's ProcessName, which can differ from the Windows service name.
                _uninstallEngine.KillProcess(installContext.Service.ProcessName);
            }
        }

        public void KillProcess(string processName)
        {
            _logger.Debug("Calling IUninstallServicesEngine.KillProcess(" + processName + ")");
            _uninstallEngine.KillProcess(processName);
        }

        public void CleanUpDirectory(string path)
        {
            // A missing directory is skipped without logging, so repeated cleanup calls do
            // nothing.
            if (System.IO.Directory.Exists(path))
            {
                _logger.Debug("Calling IUninstallServicesEngine.CleanUpDirectory(" + path + ")");
                _uninstallEngine.CleanUpDirectory(path);
            }
        }

        /// <summary>
        /// Polls the service list with no delay between calls for up to one minute. It returns true
        /// as soon as no entry has this name, and false once the minute has passed.
        /// </summary>
        private bool WaitForServiceToRelieveResources(string serviceName)
        {
            TimeSpan timeout = TimeSpan.FromMinutes(1);
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < timeout)
            {
                if (_serviceInformationHelper.GetServices().All(a => a.Name != serviceName))
                {
                    return true;
                }
            }

            stopwatch.Stop();
            return false;
        }
    }
}
