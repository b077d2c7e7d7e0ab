/*
 * Uninstalls a service given its description, path, TopShelf flag, name and arguments; it also
 * cleans up directories and kills processes by name.
 */
using GalraNo.Api.Nexus.Common.Installation.Services;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface IUninstallServicesManager
    {
        void UninstallService(IGalraNoService galraNoService, string path, bool isTopShelf, string serviceName, string arguments);

        void CleanUpDirectory(string path);

        void KillProcess(string processName);
    }
}
