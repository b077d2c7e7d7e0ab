/*
 * Reports an error when the system drive has less than a fixed 200 MB free and success otherwise,
 * using the free space the base class loads on each run. It needs no configuration and inherits
 * the base class's early trigger on disk-full exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class MinimumDiskSpaceCheck : DiskSpaceCheck
    {
        /// <summary>
        /// Fixed rather than configurable, so IsConfigurationValid is always true.
        /// </summary>
        private const int ErrorMbDiskSize = 200;

        public MinimumDiskSpaceCheck(IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger
            , IFileSystemProvider fileSystemProvider)
            : base(serviceCheckManager, serviceCheckHelper, logger
                , fileSystemProvider)
        {
        }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => null;
        public override bool IsConfigurationValid => true;

        public override Task Execute()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!CanPerformCheck())
                        return;

                    LoadDriveInfo();
                    // Uses 1,048,576 bytes per MB with integer division: 209,715,199 bytes gives
                    // 199 MB, an error, while 209,715,200 gives exactly 200 and passes.
                    var freeSpaceMb = FreeSpace / 1048576;
                    if (freeSpaceMb < ErrorMbDiskSize)
                    {
                        ReportError($"Available disk space is below {ErrorMbDiskSize} MB");
                        return;
                    }

                    ReportSuccess($"Available disk space is at or above {ErrorMbDiskSize} MB");
                }
                catch (Exception exception)
                {
                    ReportError("Failed to complete MB available disk space check", exception);
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            //Do nothing here.
        }
    }
}
