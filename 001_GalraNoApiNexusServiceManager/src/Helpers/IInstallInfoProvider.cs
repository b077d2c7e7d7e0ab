using System.Diagnostics;
using System.IO;

namespace GalraNo.Api.Nexus.ServiceManager.Helpers
{
    public interface IInstallInfoProvider
    {
        /// <summary>
        /// Returns full path of the relative path specified.
        /// </summary>
        /// <param name="relativePath">Relative path</param>
        /// <returns>Full path</returns>
        string GetFullPath(string relativePath);

        /// <summary>
        /// Returns complete executable name, including extension.
        /// This handles GetExecutingAssembly when used in tests.
        /// </summary>
        /// <returns>Executable name</returns>
        string ExecutableName();

        /// <summary>
        /// Returns the application's name.
        /// </summary>
        string ApplicationName();

        /// <summary>
        /// Application path
        /// Currently used for selecting where to install.
        /// </summary>
        string ApplicationPath { get; set; }

        /// <summary>
        /// Gives the install path used when the user has not chosen one.
        /// </summary>
        string DefaultApplicationPath();

        /// <summary>
        /// Returns the directory where the application resides.
        /// </summary>
        /// <returns>Application path</returns>
        string FullApplicationPath();

        FileVersionInfo GetVersionInfo();

        string GetEntryAssemblyName();

        Stream GetResourceStream(string resource);

        string GetCompanyName();

        string GetInstallationDrive();

        /// <summary>
        /// Changes where later installs are placed.
        /// </summary>
        void SetInstallationDirectory(string installationDrive);
    }
}
