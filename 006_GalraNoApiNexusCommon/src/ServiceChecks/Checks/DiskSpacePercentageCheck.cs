/*
 * Reports error, warning or success from the percentage of the system drive that is free, using
 * the drive figures the base class loads on each run. The error tier is tested first, so a drive
 * below both limits reports only the error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class DiskSpacePercentageCheck : DiskSpaceCheck
    {
        public DiskSpacePercentageCheck(IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger
            , IFileSystemProvider fileSystemProvider)
            : base(serviceCheckManager, serviceCheckHelper, logger
                , fileSystemProvider)
        {
            WarningPercent = 15;
            ErrorPercent = 10;
        }

        public int WarningPercent { get; set; }
        public int ErrorPercent { get; set; }

        /// <summary>
        /// Warning must be strictly above error, with both from 0 to 99, so a valid configuration
        /// always has WarningPercent of at least 1.
        /// </summary>
        public override bool IsConfigurationValid => WarningPercent >= 0 && WarningPercent < 100
                                                     && ErrorPercent >= 0 && ErrorPercent < 100
                                                     && WarningPercent > ErrorPercent;

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => null;
        public override Task Execute()
        {
            // The work runs on a thread-pool task, and every failure is reported through
            // ReportError rather than faulting the returned task.
            return Task.Run(() =>
            {
                try
                {
                    if (!CanPerformCheck())
                        return;

                    LoadDriveInfo();

                    // The free fraction of the drive, rounded to two places, then scaled to a
                    // whole percent. Example: 12.4 GB free of 100 GB gives 0.124,
                    // rounded to 0.12, so 12, which is a warning with the defaults.
                    double freeSpaceFraction = (double)FreeSpace / TotalSize;
                    int freeSpacePercent = (int)Math.Round(Math.Round(freeSpaceFraction, 2) * 100);
                    // Strict comparison: exactly 10% free with the defaults gives a warning, not
                    // an error. An ErrorPercent of 0 turns the error tier off.
                    if (ErrorPercent > 0 && freeSpacePercent < ErrorPercent)
                    {
                        ReportError($"Available disk space is below {ErrorPercent}%");
                        return;
                    }

                    // Example with the defaults: 14% free gives a warning and 15% gives success.
                    if (WarningPercent > 0 && freeSpacePercent < WarningPercent)
                    {
                        ReportWarning($"Available disk space is below {WarningPercent}%");
                        return;
                    }

                    ReportSuccess($"Available disk space is at or above {WarningPercent}%");
                }
                catch (Exception exception)
                {
                    ReportError("Failed to complete available disk space check", exception);
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            //Do nothing here.
        }
    }
}
