namespace GalraNo.Api.Nexus.ServiceManager.Engine
{

    public interface IUninstallServicesEngine
    {
        /// <summary>
        /// Removes specified service
        /// </summary>
        void DeleteService(string fileName, string arguments);
    
        /// <summary>
        /// Deletes cache and other unnecessary files from directory
        /// </summary>
        /// <param name="path">directory path</param>
        void CleanUpDirectory(string path);

        /// <summary>
        /// Kills process
        /// </summary>
        /// <param name="processName">name of process</param>
        void KillProcess(string processName);

        /// <summary>
        /// Deletes specified service
        /// </summary>
        void UninstallService(string serviceName, string servicePath, bool isTopShelf,
           string additionalArguments = "");
    }
}
