using System.Threading.Tasks;
using System.Collections.Generic;
using GalraNo.Api.Nexus.ServiceManager.Model;
using System.Security.AccessControl;



namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// Prequisites engine for things that are installed prior to services
    /// </summary>
    public interface IPrerequisitesEngine
    {
        /// <summary>
        /// Makes sure the net.tcp port sharing is enabled
        /// </summary>
        void EnableNetTcpPortSharing();

        /// <summary>
        /// Runs through all the prerequisites to check and see if we are set to run.
        /// </summary>
        /// <returns>The checked prerequisite items</returns>
        Task<List<PrerequisiteItem>> RunPrerequisitesCheck();
    }
}
