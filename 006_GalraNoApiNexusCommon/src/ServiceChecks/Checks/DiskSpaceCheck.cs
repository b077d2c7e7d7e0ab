/*
 * Shared base for the disk space checks. LoadDriveInfo fills TotalSize and FreeSpace for the drive
 * that holds the system directory, and derived checks call it at the start of each run before
 * comparing the two values. ProcessException lets exceptions seen elsewhere force an early recheck
 * when they carry a disk-full HResult.
 */
using System;
using System.Collections.Generic;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public abstract class DiskSpaceCheck : ServiceCheck
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private string _osDrive;
        /// <summary>
        /// HResult values that ProcessException treats as evidence of a full disk.
        /// </summary>
        readonly HashSet<int> _knownDiskSpaceLowHResults = new HashSet<int>()
        {
            -2147024857, //ERROR_HANDLE_DISK_FULL 
            -2147024784, //ERROR_DISK_FULL 
        };

        protected DiskSpaceCheck(IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger
            , IFileSystemProvider fileSystemProvider)
            : base(serviceCheckManager, serviceCheckHelper, logger)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        public override int ErrorInterval => 30;
        protected long TotalSize { get; private set; }
        protected long FreeSpace { get; private set; }

        protected void LoadDriveInfo()
        {
            // The drive root is looked up once and cached; the sizes are read again on every call.
            if (string.IsNullOrWhiteSpace(_osDrive))
            {
                var systemPath = _fileSystemProvider.GetSystemDirectory();
                _osDrive = _fileSystemProvider.GetPathRoot(systemPath);
            }

            TotalSize = _fileSystemProvider.DriveInfoTotalSize(_osDrive);
            FreeSpace = _fileSystemProvider.DriveInfoAvailableFreeSpace(_osDrive);
        }

        public override void ProcessException(Exception exception)
        {
            try
            {
                // Nothing is triggered while the check is disabled or already in the error state.
                if (!Enabled || CheckState == State.Error)
                    return;

                // Walks the InnerException chain, so a disk-full error wrapped inside other
                // exceptions still triggers exactly one check.
                while (exception != null)
                {
                    if (_knownDiskSpaceLowHResults.Contains(exception.HResult))
                    {
                        TriggerCheck();
                        return;
                    }

                    exception = exception.InnerException;
                }
            }
            catch (Exception ex)
            {
                LogError("Could not process exception", ex);
            }
        }
    }
}
