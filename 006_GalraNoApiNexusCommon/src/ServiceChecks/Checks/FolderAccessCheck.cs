/*
 * Shared base for checks that confirm the service user holds given rights on a folder. The
 * protected Execute resolves the folder, reads its effective rights through the file system
 * provider and requires every requested right bit. With the flag set, a missing folder is judged
 * by its nearest existing ancestor, while the messages still name the requested path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public abstract class FolderAccessCheck : ServiceCheck
    {
        private readonly IFileSystemProvider _fileSystemProvider;

        protected FolderAccessCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , IFileSystemProvider fileSystemProvider)
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => null;
        public override int ErrorInterval => 30;

        public override void ProcessException(Exception exception)
        {
        }

        protected override void Dispose(bool disposing)
        {
            //Do nothing here.
        }

        protected Task Execute(string folderPath, string[] minimumRights, bool checkParentWhenFolderMissing)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!CanPerformCheck())
                        return;

                    var folderInfo = _fileSystemProvider.GetDirectoryInfo(folderPath);
                    // Example: for C:\GalraNo\ApiServices with neither folder present, the loop
                    // climbs to C:\ and its rights are checked. The result is null only after
                    // climbing past the root.
                    while (folderInfo != null && !folderInfo.Exists && checkParentWhenFolderMissing)
                        folderInfo = folderInfo.Parent;

                    if (folderInfo == null)
                    {
                        ReportError($"Could not find '{folderPath}'");
                        return;
                    }

                    var folderRights = _fileSystemProvider.GetEffectiveRights(folderInfo.FullName);
                    var minimumFolderRights = ConvertToFilesystemRights(minimumRights);
                    var rightsText = string.Join("/", minimumRights);
                    // Passes only if every bit of the combined minimum is set, so holding Read and
                    // Write without Delete fails.
                    if ((folderRights & minimumFolderRights) == minimumFolderRights)
                    {
                        ReportSuccess($"Service user has '{rightsText}' rights for folder '{folderPath}'");
                        return;
                    }

                    ReportError($"Service user does not have '{rightsText}' rights for folder '{folderPath}'");
                }
                catch (Exception exception)
                {
                    ReportError($"Failed to complete rights check for folder '{folderPath}'", exception);
                }
            });
        }

        /// <summary>
        /// Combines the names case-insensitively into one flags value; for example, "read" and
        /// "Write" become Read | Write.
        /// </summary>
        private static FileSystemRights ConvertToFilesystemRights(IEnumerable<string> rights)
        {
            var folderRights = (FileSystemRights)0;
            rights.ForEach(rightName =>
            {
                // A name that does not parse leaves right at its default of 0, so it adds no bits.
                Enum.TryParse(rightName, true, out FileSystemRights right);
                folderRights |= right;
            });
            return folderRights;
        }
    }
}
