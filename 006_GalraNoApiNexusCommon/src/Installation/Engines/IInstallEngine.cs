/*
 * Contract for registering a service executable with Windows, with a TopShelf switch, service
 * type, a progress value and optional extra arguments.
 */
using GalraNo.Api.Nexus.Common.Enums;

namespace GalraNo.Api.Nexus.Common.Installation.Engines
{
    public interface IInstallEngine
    {
        void InstallService(string servicePath, string serviceName, string displayName, bool isTopShelf,
            ServiceType serviceType, int progress, string additionalArguments = "");
    }
}
