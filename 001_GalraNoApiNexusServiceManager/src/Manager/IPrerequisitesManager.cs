using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface IPrerequisitesManager
    {
        /// <summary>
        /// Install prerequisites that need to run prior to application services being installed.
        /// </summary>
        void PerformPrerequisitesOperations();
    }
}
