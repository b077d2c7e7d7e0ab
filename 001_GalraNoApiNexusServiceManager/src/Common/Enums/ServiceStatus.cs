/*
 * Three service states; NotInstalled is 0, so it is the default value.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Common.Enums
{
    public enum ServiceStatus
    {
        NotInstalled = 0,
        NotRunning = 1,
        Running = 2
    }
}
