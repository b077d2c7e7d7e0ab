/*
 * Uninstalls a Windows service in escalating steps: stop it, ask the uninstall engine to remove
 * it, delete it through sc.exe if it is still listed, and kill its process if it stays listed for
 * a minute. Stop and uninstall failures are logged instead of thrown, so the later steps still
 * run. The other public methods are logged pass-throughs to the same engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using SC = System.ServiceProcess.ServiceController;
using ServiceStatus = System.ServiceProcess.ServiceControllerStatus;
namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public class UninstallServicesManager : IUninstallServicesManager
    {
        readonly IVolatileCache _cache;
        readonly ILogger _logger;
        readonly IServiceInformationEngine _serviceInformationEngine;
        readonly ISettingsFactory _settingsFactory;
        readonly IUninstallServicesEngine _uninstallServicesEngine;

        public UninstallServicesManager(IVolatileCache cache, ISettingsFactory settingsFactory,
            IUninstallServicesEngine uninstallServicesEngine, IServiceInformationEngine serviceInformationEngine, ILogger logger)
        {
            _cache = cache;
            _settingsFactory = settingsFactory;
            _uninstallServicesEngine = uninstallServicesEngine;
            _serviceInformationEngine = serviceInformationEngine;
            _logger = logger;
        }

        /// <summary>
        /// Errors from listing services, from the sc.exe delete or from killing the process are not
        /// caught here and reach the caller.
        /// </summary>
        public void UninstallService(IGalraNoService galraNoService, string path, bool isTopShelf, string serviceName, string arguments)
        {
            try
            {
                // A null name becomes an empty string; any exception from Stop, or from
                // WaitForStatus when the service has not stopped within three minutes, is logged
                // in the catch below.
                using (var serviceController = new SC(serviceName ?? ""))
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceStatus.Stopped, TimeSpan.FromMinutes(3));
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Error trying to stop the service. : Exception : {e}");
            }

            // A backslash is always inserted, e.g. path C:\Svc and executable Foo.exe give
            // C:\Svc\Foo.exe.
            var fullPath = path + @"\" + galraNoService.ExecutableName;
            try
            {
                _logger.Debug($"Calling IUninstallServicesEngine.UninstallService({serviceName}, {path}, {isTopShelf}, {arguments})");
                _uninstallServicesEngine.UninstallService(serviceName, fullPath, isTopShelf, arguments);
            }
            catch (Exception e)
            {
                // The failure is only logged, so the sc.exe delete and process kill below still run.
                _logger.Error($"Could Not Uninstall Regularly. Proceeding To Delete Service Name From Service Manager (Services.Msc). Exception: {e}");
            }

            // Only a service still listed under exactly this name, compared case-sensitively, gets
            // the sc.exe delete.
            if (_serviceInformationEngine.LoadServices().Any(a => a.Name == serviceName))
                _uninstallServicesEngine.DeleteService("sc.exe", "delete \"" + serviceName + "\"");

            if (!WaitForServiceToRelieveResources(serviceName)) _uninstallServicesEngine.KillProcess(galraNoService.ProcessName);
        }

        public void KillProcess(string processName)
        {
            _logger.Debug("Calling IUninstallServicesEngine.KillProcess(" + processName +")");
            _uninstallServicesEngine.KillProcess(processName);
        }

        public void CleanUpDirectory(string path)
        {
            // A missing directory returns silently, with no log entry and no engine call.
            if (!Directory.Exists(path))
                return;

            _logger.Debug("Calling IUninstallServicesEngine.CleanUpDirectory(" + path + ")");
            _uninstallServicesEngine.CleanUpDirectory(path);
        }

        /// <summary>
        /// Calls LoadServices again and again with no pause, returning true once no entry has the
        /// name and false once one minute has passed.
        /// </summary>
        bool WaitForServiceToRelieveResources(string serviceName)
        {
            var timeout = TimeSpan.FromMinutes(1.0);
            var sw = Stopwatch.StartNew();

            while (sw.Elapsed < timeout)
            {
                if (_serviceInformationEngine.LoadServices().All(a => a.Name != serviceName))
                    return true;
            }

            sw.Stop();
            return false;
        }
    }
}
