/*
 * Builds the list of prerequisite results for this machine. RunPrerequisitesCheck first adds the
 * .NET Core hosting result. It then creates six machine checks that share one
 * RunOnceServiceCheckHelper, runs them one after another and turns each outcome into a
 * PrerequisiteItem. The helper replaces the scheduler the checks normally use: when one check asks
 * about another, the helper finds that check in the same list and runs it synchronously.
 * EnableNetTcpPortSharing stands apart and hands the work to the install services engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.ServiceChecks;
using GalraNo.Api.Nexus.Common.ServiceChecks.Checks;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// Checks this machine before services are installed: 006's service checks whose subject is
    /// the machine, each run once here instead of on their schedule, and the .NET Core hosting
    /// check. A check's error is a show stopper and its warning a warning.
    /// </summary>
    public class PrerequisitesEngine : IPrerequisitesEngine
    {
        /// <summary>
        /// The Windows service name of Net.Tcp Port Sharing, passed to RunService.
        /// </summary>
        private const string NetTcpPortSharingServiceName = "NetTcpPortSharing";

        private readonly IServiceCheckManager _serviceCheckManager;
        private readonly ILogger _logger;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IConfigurationManagerProvider _configurationManagerProvider;
        private readonly IGlobalMemoryStatusExProvider _globalMemoryStatusExProvider;
        private readonly IDotNetCoreAvailabilityHelper _dotNetCoreAvailabilityHelper;
        private readonly IInstallServicesEngine _installServicesEngine;

        public PrerequisitesEngine(IServiceCheckManager serviceCheckManager, ILogger logger, IFileSystemProvider fileSystemProvider,
            IConfigurationManagerProvider configurationManagerProvider, IGlobalMemoryStatusExProvider globalMemoryStatusExProvider,
            IDotNetCoreAvailabilityHelper dotNetCoreAvailabilityHelper, IInstallServicesEngine installServicesEngine)
        {
            _serviceCheckManager = serviceCheckManager;
            _logger = logger;
            _fileSystemProvider = fileSystemProvider;
            _configurationManagerProvider = configurationManagerProvider;
            _globalMemoryStatusExProvider = globalMemoryStatusExProvider;
            _dotNetCoreAvailabilityHelper = dotNetCoreAvailabilityHelper;
            _installServicesEngine = installServicesEngine;
        }

        /// <summary>
        /// Sets the Net.Tcp Port Sharing service to start automatically and starts it.
        /// </summary>
        public void EnableNetTcpPortSharing()
        {
            _logger.Debug($"Calling IInstallServicesEngine.RunService({NetTcpPortSharingServiceName})");
            _installServicesEngine.RunService(NetTcpPortSharingServiceName);
        }

        public async Task<List<PrerequisiteItem>> RunPrerequisitesCheck()
        {
            var items = new List<PrerequisiteItem> { CheckDotNetCore() };

            var helper = new RunOnceServiceCheckHelper();
            var checks = new List<ServiceCheck>
            {
                new MemoryCheck(_serviceCheckManager, helper, _logger, _globalMemoryStatusExProvider),
                new MinimumDiskSpaceCheck(_serviceCheckManager, helper, _logger, _fileSystemProvider),
                new DiskSpacePercentageCheck(_serviceCheckManager, helper, _logger, _fileSystemProvider),
                new ApiServicesFolderAccessCheck(_serviceCheckManager, helper, _logger, _fileSystemProvider),
                new AppDataFolderAccessCheck(_serviceCheckManager, helper, _logger, _fileSystemProvider),
                new PackageFolderAccessCheck(_serviceCheckManager, helper, _logger, _fileSystemProvider, _configurationManagerProvider)
            };
            // The helper must hold the list before any check runs, because a running check may
            // look up another check through it.
            helper.Checks = checks;

            foreach (var check in checks)
            {
                using (check)
                {
                    // The fresh Id lets TriggerJob find this check. Enabled matters because the
                    // helper's queries skip disabled checks or count them as passing.
                    check.Id = Guid.NewGuid();
                    check.Enabled = true;
                    // Checks run one at a time in list order. ConfigureAwait(false) means the rest
                    // of the method need not resume on the caller's context.
                    await check.Execute().ConfigureAwait(false);
                    // Passed holds only for Success. Severity is Warning only for the Warning
                    // state, and every other state is a show stopper. A memory check that ends in
                    // Warning, for example, gives Passed false and Severity Warning.
                    items.Add(new PrerequisiteItem
                    {
                        // "ApiServicesFolderAccessCheck" is shown as "Api Services Folder Access".
                        Name = Regex.Replace(check.GetType().Name.Replace("Check", string.Empty), "(?<=[a-z])(?=[A-Z])", " "),
                        Information = check.CheckMessage,
                        Passed = check.CheckState == State.Success,
                        Severity = check.CheckState == State.Warning ? PrerequisiteSeverity.Warning : PrerequisiteSeverity.ShowStopper
                    });
                }
            }

            return items;
        }

        /// <summary>
        /// The API services need the ASP.NET Core hosting bundle; any one of the helper's three
        /// ways of finding it is enough.
        /// </summary>
        private PrerequisiteItem CheckDotNetCore()
        {
            // The || operators short-circuit: the registry scan runs first, and the directory and
            // CLI scans run only while nothing has been found.
            var found = _dotNetCoreAvailabilityHelper.ScanRegistryForDotNetCore()
                        || _dotNetCoreAvailabilityHelper.ScanDirectoryForDotNetCore()
                        || _dotNetCoreAvailabilityHelper.ScanCliOutputForDotNetCore();
            var version = _dotNetCoreAvailabilityHelper.MinimumDotNetCoreVersion;
            // This item is always first in the list and is a show stopper whether it passed or
            // not. Its message names the minimum version, and on failure also the installer file
            // and where to get it.
            return new PrerequisiteItem
            {
                Name = ".NET Core Hosting Bundle",
                Information = found
                    ? $".NET Core {version} or later is installed"
                    : $".NET Core {version} or later is not installed. Install {_dotNetCoreAvailabilityHelper.ExeFileName} from {_dotNetCoreAvailabilityHelper.DotNetCoreUrl}",
                Passed = found,
                Severity = PrerequisiteSeverity.ShowStopper
            };
        }

        /// <summary>
        /// The checks' helper without a scheduler: the checks of this run are all there is, and a
        /// triggered check runs at once.
        /// </summary>
        private sealed class RunOnceServiceCheckHelper : IServiceCheckHelper
        {
            /// <summary>
            /// Starts empty. RunPrerequisitesCheck replaces it with the current run's checks before
            /// any of them executes.
            /// </summary>
            public List<ServiceCheck> Checks { get; set; } = new List<ServiceCheck>();

            public IServiceCheck GetParameterlessServiceCheck(Type serviceCheckType)
            {
                // Matches the exact runtime type, not subclasses. The first match wins, and null
                // means the type is not part of this run.
                return Checks.FirstOrDefault(c => c.GetType() == serviceCheckType);
            }

            public bool WaitForAllChecksToPass(CancellationToken cancellationToken, int checkIntervalSeconds, params Type[] checkTypes)
            {
                // Types not in this run are dropped, so they neither block nor count. Any
                // requested check still Uninitialized is run now, synchronously. The result is
                // true unless cancellation was requested or an enabled check did not end in
                // Success.
                var requestedChecks = checkTypes.Select(GetParameterlessServiceCheck).Where(c => c != null).ToList();
                requestedChecks.Where(c => c.CheckState == State.Uninitialized).ToList().ForEach(c => TriggerJob(c.Id));
                return !cancellationToken.IsCancellationRequested && requestedChecks.All(c => !c.Enabled || c.CheckState == State.Success);
            }

            public IEnumerable<IServiceCheck> AllEnabledChecksWhere(Func<IServiceCheck, bool> predicate, params Type[] checkTypes)
            {
                // Only enabled checks are considered. Any still Uninitialized are run first, and
                // the predicate filters the rest lazily when the result is enumerated.
                var requestedChecks = checkTypes.Select(GetParameterlessServiceCheck).Where(c => c != null && c.Enabled).ToList();
                requestedChecks.Where(c => c.CheckState == State.Uninitialized).ToList().ForEach(c => TriggerJob(c.Id));
                return requestedChecks.Where(predicate);
            }

            public void TriggerJob(Guid id)
            {
                // Blocks until the check's task finishes. Because of the null-conditional call, an
                // unknown id does nothing.
                Checks.FirstOrDefault(c => c.Id == id)?.Execute().GetAwaiter().GetResult();
            }
        }
    }
}
