/*
 * Computes the ApiServices folder under a GalraNo folder at the root of the system drive and has
 * the shared folder check verify that the service user holds Read, Write and Delete there. The
 * path is built once in the constructor. If building it throws, the path is left empty, and
 * IsConfigurationValid then reports the configuration as invalid.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    /// <summary>
    /// Requires Read, Write and Delete for the service user on GalraNo\ApiServices at the root of
    /// the system drive.
    /// </summary>
    public class ApiServicesFolderAccessCheck : FolderAccessCheck
    {
        private string FolderPath { get; }

        public ApiServicesFolderAccessCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , IFileSystemProvider fileSystemProvider)
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger
                , fileSystemProvider)
        {
            try
            {
                var systemPath = fileSystemProvider.GetSystemDirectory();
                var drive = fileSystemProvider.GetPathRoot(systemPath);
                // Example: a system directory of C:\Windows\System32 has root C:\, giving
                // C:\GalraNo\ApiServices.
                FolderPath = fileSystemProvider.Combine(drive, "GalraNo", "ApiServices");
            }
            catch (System.Exception exception)
            {
                FolderPath = "";
                LogError($"Could not properly construct {GetType().Name}", exception);
            }
        }

        /// <summary>
        /// The empty path left by a failed constructor lands here as an invalid configuration.
        /// </summary>
        public override bool IsConfigurationValid => !string.IsNullOrWhiteSpace(FolderPath);

        public override System.Threading.Tasks.Task Execute()
        {
            // The true flag lets the base check climb to the nearest existing parent when the
            // folder has not been created yet.
            return Execute(FolderPath, new[] { "Read", "Write", "Delete" }, true);
        }
    }
}
