/*
 * Runs the machine prerequisites through IPrerequisitesEngine, which here means only enabling
 * Net.Tcp port sharing, logged at debug level before the call.
 */
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public class PrerequisitesManager : IPrerequisitesManager
    {
        private readonly IPrerequisitesEngine _prerequisitesEngine;
        private readonly ILogger _logger;

        public PrerequisitesManager(IPrerequisitesEngine prerequisitesEngine, ILogger logger)
        {
            _prerequisitesEngine = prerequisitesEngine;
            _logger = logger;
        }

        /// <summary>
        /// What the machine needs before services are installed: Net.Tcp port sharing on.
        /// </summary>
        public void PerformPrerequisitesOperations()
        {
            _logger.Debug("Calling IPrerequisitesEngine.EnableNetTcpPortSharing()");
            // Any exception from the engine reaches the caller, since nothing is caught here.
            _prerequisitesEngine.EnableNetTcpPortSharing();
        }
    }
}
