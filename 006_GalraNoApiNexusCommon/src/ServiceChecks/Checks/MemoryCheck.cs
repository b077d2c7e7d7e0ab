/*
 * Reads available physical memory from the GlobalMemoryStatusEx provider and reports an error
 * below ErrorMb, a warning below WarningMb and success otherwise. The error tier is tested first,
 * and both limits are compared against whole megabytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class MemoryCheck : ServiceCheck
    {
        private readonly IGlobalMemoryStatusExProvider _globalMemoryStatusExProvider;
        public MemoryCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , IGlobalMemoryStatusExProvider globalMemoryStatusExProvider) 
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger)
        {
            _globalMemoryStatusExProvider = globalMemoryStatusExProvider;
            WarningMb = 4096;
            ErrorMb = 250;
        }

        public int WarningMb { get; set; }
        public int ErrorMb { get; set; }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => null;
        /// <summary>
        /// WarningMb must exceed ErrorMb, so the error threshold is always the lower one.
        /// </summary>
        public override bool IsConfigurationValid => WarningMb >= 0 && ErrorMb >= 0 && WarningMb > ErrorMb;
        public override int ErrorInterval => 30;
        public override Task Execute()
        {
            // Runs on a thread-pool task; exceptions become an error report, so the returned task
            // completes normally.
            return Task.Run(() =>
            {
                try
                {
                    if (!CanPerformCheck())
                        return;

                    var memoryStatus = _globalMemoryStatusExProvider.GetMemoryStatusEx();
                    // Converts bytes to whole megabytes by integer division: 262,143,999 bytes is
                    // 249 MB, which is below the default 250 and gives an error.
                    var availableMb = memoryStatus.ullAvailPhys / (1024 * 1024);
                    if ((int)availableMb < ErrorMb)
                    {
                        ReportError($"Available memory is below {ErrorMb} MB");
                        return;
                    }
                    // Example with the defaults: 3,000 MB available gives a warning, and 4,096 MB
                    // gives success.
                    if ((int)availableMb < WarningMb)
                    {
                        ReportWarning($"Available memory is below {WarningMb} MB");
                        return;
                    }

                    ReportSuccess($"Available memory is at or above {WarningMb} MB");
                }
                catch (Exception exception)
                {
                    ReportError("Failed to measure available memory.", exception);
                }
            });
        }

        public override void ProcessException(Exception exception)
        {
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
