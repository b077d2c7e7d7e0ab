/*
 * Folder access check for the local package repository. The constructor reads the folder from the
 * LocalPackageRepositoryPath app setting. If reading throws, it falls back to a fixed default path
 * and logs an error. Execute passes that folder and the Read, Write and Delete rights to the
 * FolderAccessCheck base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using ILogger = GalraNo.Api.Common.Logger.ILogger;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class PackageFolderAccessCheck : FolderAccessCheck
    {
        public PackageFolderAccessCheck(
            IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger, 
            IFileSystemProvider fileSystemProvider, IConfigurationManagerProvider configurationManagerProvider)
            : base(serviceCheckManager, serviceCheckHelper, logger, fileSystemProvider)
        {
            try
            {
                FolderPath = configurationManagerProvider.GetAppSettingWithDefault("LocalPackageRepositoryPath", @"c:\galrano\packages");
            }
            catch (Exception ex)
            {
                FolderPath = @"c:\galrano\packages";
                LogError("Could not properly construct " + GetType().Name + " - using default path", ex);
            }
        }

        protected string FolderPath { get; }

        /// <summary>
        /// Rights are held as enum member names and checked against FileSystemRights by
        /// IsConfigurationValid; a new array is built on each access.
        /// </summary>
        private static string[] MinimumRights => new[] { nameof(FileSystemRights.Read), nameof(FileSystemRights.Write), nameof(FileSystemRights.Delete) };

        public override bool IsConfigurationValid
        {
            get
            {
                // With these three fixed names the rights conditions always hold, so validity
                // depends only on FolderPath not being blank.
                return !string.IsNullOrWhiteSpace(FolderPath) &&
                       MinimumRights != null &&
                       new List<string>(MinimumRights).All(r => Enum.IsDefined(typeof(FileSystemRights), r));
            }
        }

        public override Task Execute()
        {
            return Execute(FolderPath, MinimumRights, true);
        }
    }
}
