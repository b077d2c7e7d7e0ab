/*
 * Settings object that holds only the current environment's name as a settable string.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public class EnvironmentSettings : IEnvironmentSettings
    {
        public string CurrentEnvironment { get; set; }
    }
}
