/*
 * Starts a process from a file path behind an interface.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    public interface IProcessProvider
    {
        void StartProcess(string filePath);
    }
}
