/*
 * Holds the name of the environment currently in use, as a string.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public interface IEnvironmentSettings
    {
        public string CurrentEnvironment { get; set; }
    }
}
