/*
 * Contract for the uninstall-side work: removing a service, deleting its folder's files and ending
 * a running process by name.
 */
namespace GalraNo.Api.Nexus.Common.Installation.Engines
{
    public interface IUninstallEngine
    {
        void DeleteService(string fileName, string arguments);
        void UninstallService(string serviceName, string servicePath, bool isTopShelf, string additionalArguments = "");
        void CleanUpDirectory(string path);
        void KillProcess(string processName);
    }
}
