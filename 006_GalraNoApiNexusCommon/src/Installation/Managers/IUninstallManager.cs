/*
 * Contract for removing a service: unregistering it with the install context, stopping its process
 * by name and deleting its folder.
 */
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.Managers
{
    public interface IUninstallManager
    {
        void UninstallService(InstallStepsContext installContext, bool isTopShelf, string serviceName, string arguments);
        void KillProcess(string processName);
        void CleanUpDirectory(string path);
    }
}
