/*
 * Supplies install-time facts about the running entry assembly and the stored installation
 * directory. These include the base path, version info, embedded resources and company name. The
 * assembly and base directory are captured once in static fields shared by all instances. Reading
 * and moving the installation directory goes through ISettingsFactory, and a move is written back
 * with StoreSettingInstance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Helpers
{
    public class InstallInfoProvider : IInstallInfoProvider
    {
        private readonly ISettingsFactory _settingsFactory;

        public InstallInfoProvider(ISettingsFactory settingsFactory)
        {
            _settingsFactory = settingsFactory;
        }

        /// <summary>
        /// Captured once at type initialisation. Every member that reads version info, resources or
        /// attributes depends on it.
        /// </summary>
        private static readonly Assembly m_InstallerAssembly = Assembly.GetEntryAssembly();
        private static readonly string m_BasePath = AppDomain.CurrentDomain.BaseDirectory;

        public string GetFullPath(string relativePath)
        {
            return Path.Combine(m_BasePath, relativePath);
        }

        public string ExecutableName()
        {
            return "ServiceManager";
        }

        public string ApplicationName()
        {
            return "GalraNo API Suite Manager";
        }

        public string ApplicationPath { get; set; }

        public string DefaultApplicationPath()
        {
            return @"C:\GalraNo\";
        }

        public string FullApplicationPath()
        {
            return Path.Combine(ApplicationPath + @"\" + ApplicationName() + "-" + GetVersionInfo().FileVersion);
        }

        public FileVersionInfo GetVersionInfo()
        {
            return FileVersionInfo.GetVersionInfo(m_InstallerAssembly.Location);
        }

        public string GetEntryAssemblyName()
        {
            return m_InstallerAssembly?.GetName()?.Name;
        }

        public Stream GetResourceStream(string resource)
        {
            // Manifest resources are named after the assembly. For assembly name A and resource
            // "Icons.app.ico", this looks up "A.Icons.app.ico".
            return m_InstallerAssembly.GetManifestResourceStream(m_InstallerAssembly.GetName().Name + "." + resource);
        }

        /// <summary>
        /// Tries three sources in order: the AssemblyCompany attribute, then the file version's
        /// company, then the first segment of the entry point's namespace. For example,
        /// "GalraNo.Api.Nexus" yields "GalraNo". A namespace without a dot is returned whole, and a
        /// missing entry point yields an empty string.
        /// </summary>
        public string GetCompanyName()
        {
            var company = m_InstallerAssembly.GetCustomAttributes<AssemblyCompanyAttribute>().FirstOrDefault()?.Company;

            if (string.IsNullOrWhiteSpace(company))
                company = GetVersionInfo().CompanyName;

            if (string.IsNullOrWhiteSpace(company))
            {
                var nameSpace = m_InstallerAssembly.EntryPoint?.ReflectedType?.Namespace ?? string.Empty;
                var indexOf = nameSpace.IndexOf(".", StringComparison.OrdinalIgnoreCase);

                company = indexOf != -1 ? nameSpace.Substring(0, indexOf) : nameSpace;
            }

            return company;
        }

        public string GetInstallationDrive()
        {
            var installedApplicationDirectory = _settingsFactory.GetOrCreateSetting<IInstalledSettings>().InstallationDirectory;
            // GetPathRoot returns null only for a null directory. In that case the root of the
            // default path, "C:\", is used.
            return Path.GetPathRoot(installedApplicationDirectory) ?? Path.GetPathRoot(DefaultApplicationPath());
        }

        /// <summary>
        /// With stored "C:\GalraNo\App" and drive "D:\", the new directory is "D:\GalraNo\App".
        /// When nothing is stored, ApplicationPath is moved instead. The updated setting is
        /// persisted.
        /// </summary>
        public void SetInstallationDirectory(string installationDrive)
        {
            var installedSettings = _settingsFactory.GetOrCreateSetting<IInstalledSettings>();
            var installedApplicationDirectory = installedSettings.InstallationDirectory ?? ApplicationPath;

            var oldRoot = Path.GetPathRoot(installedApplicationDirectory);
            var newPath = Path.Combine(installationDrive, installedApplicationDirectory.Substring(oldRoot.Length));

            installedSettings.InstallationDirectory = newPath;
            _settingsFactory.StoreSettingInstance<IInstalledSettings>(installedSettings, null);
        }
    }
}
