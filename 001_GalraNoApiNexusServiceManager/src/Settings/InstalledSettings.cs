/*
 * Settings object that records whether the product is installed and where.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public class InstalledSettings : IInstalledSettings
    {
        public bool IsInstalled { get; set; }
        public string InstallationDirectory { get; set; }
    }
}
