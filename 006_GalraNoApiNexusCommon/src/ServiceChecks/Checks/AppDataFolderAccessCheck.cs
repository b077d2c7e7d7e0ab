/*
 * Verifies that the service user holds Read, Write and Delete on the common application data
 * folder reported by the file system provider, reusing the shared folder check. A lookup failure
 * in the constructor leaves the path empty, which marks the configuration invalid.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class AppDataFolderAccessCheck : FolderAccessCheck
    {
        private string FolderPath { get; }

        public AppDataFolderAccessCheck(IServiceCheckManager serviceCheckManager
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
                FolderPath = fileSystemProvider.GetCommonApplicationDataFolder();
            }
            catch (System.Exception exception)
            {
                // Empty rather than unset, so IsConfigurationValid reads it as invalid.
                FolderPath = "";
                LogError($"Could not properly construct {GetType().Name}", exception);
            }
        }

        public override bool IsConfigurationValid => !string.IsNullOrWhiteSpace(FolderPath);

        public override System.Threading.Tasks.Task Execute()
        {
            // With true, a missing folder is judged by the rights on its nearest existing parent.
            return Execute(FolderPath, new[] { "Read", "Write", "Delete" }, true);
        }
    }
}
