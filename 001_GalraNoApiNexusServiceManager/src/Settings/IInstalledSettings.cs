/*
 * Records whether installation happened and the directory it used.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public interface IInstalledSettings
    {
        public bool IsInstalled { get; set; }
        public string InstallationDirectory { get; set; }
    }
}
