namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    /// <summary>
    /// A true result says nothing about the install outcome; callers must verify the installed
    /// application separately.
    /// </summary>
    public interface IExternalInstaller
    {
        /// <summary>
        /// Used when the install is done in a different process (install shield);
        /// </summary>
        /// <param name="executableName"></param>
        /// <param name="arguments"></param>
        /// <returns>
        /// true if the installer was successfully invoked. It does not imply that the installs
        /// succeeded.
        /// </returns>
        bool InstallExternalApplication(string executableName, string arguments);
    }
}
