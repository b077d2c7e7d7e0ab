/*
 * Runs the prerequisites engine against a machine described by the test. Drive sizes, folder
 * rights, free memory and the .NET Core scans are answered from Run's parameters. Folder paths
 * point into the temp folder, and other file-system calls reach the real provider. Each test reads
 * the returned items by name, pass flag, severity and text. A separate test drives the pre-install
 * step through PrerequisitesManager and records which services it starts.
 */
using System.Security.AccessControl;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.WindowsMethods;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Model;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part001
{
    /// <summary>
    /// The prerequisites engine runs 006's machine checks once each. The real file-system
    /// provider answers for the folders; the drive sizes, NTFS rights, memory reading and the
    /// .NET Core scans are Windows facilities and are set here.
    /// </summary>
    public class PrerequisitesEngineTests
    {
        /// <summary>
        /// One mebibyte in bytes; the sizes below are given in MB and scaled by this value.
        /// </summary>
        private const long Mb = 1024 * 1024;

        /// <summary>
        /// The defaults describe a machine that passes every check, so each test changes only the
        /// values its case needs.
        /// </summary>
        private static List<PrerequisiteItem> Run(ulong availableMemoryMb = 8192, long freeMb = 50_000, FileSystemRights rights = FileSystemRights.FullControl, bool dotNetCore = true)
        {
            // Members not listed here go to the real FileSystemProvider, so its folder work
            // happens under the temp path. The drive total is fixed at 100,000 MB.
            var fileSystem = Fake<IFileSystemProvider>.Of(new FileSystemProvider(),
                ("GetSystemDirectory", _ => Path.Combine(Path.GetTempPath(), "System32")),
                ("GetCommonApplicationDataFolder", _ => Path.GetTempPath()),
                ("DriveInfoTotalSize", _ => 100_000 * Mb),
                ("DriveInfoAvailableFreeSpace", _ => freeMb * Mb),
                ("GetEffectiveRights", _ => rights));
            var memory = Fake<IGlobalMemoryStatusExProvider>.Of(("GetMemoryStatusEx", _ => new MemoryStatusEx { ullAvailPhys = availableMemoryMb * (ulong)Mb }));
            // One answer serves all three scans, so the dotNetCore flag turns every detection
            // route on or off together.
            var scan = (Func<object[], object>)(_ => dotNetCore);
            var dotNet = Fake<IDotNetCoreAvailabilityHelper>.Of(("ScanRegistryForDotNetCore", scan), ("ScanDirectoryForDotNetCore", scan),
                ("ScanCliOutputForDotNetCore", scan), ("MinimumDotNetCoreVersion", _ => new Version(3, 1, 3)), ("DotNetCoreUrl", _ => "https://dotnet.example/hosting.exe"));

            var engine = new PrerequisitesEngine(new StubServiceCheckManager(), Fake<ILogger>.Of(), fileSystem,
                new ConfigurationManagerProvider(), memory, dotNet, Fake<IInstallServicesEngine>.Of());
            // Blocks on the asynchronous check so the tests can stay synchronous.
            return engine.RunPrerequisitesCheck().GetAwaiter().GetResult();
        }

        [Fact]
        public void AMachineThatMeetsEveryCheckPassesThemAll()
        {
            var items = Run();

            // Seven items come back in this order, one for each check.
            Assert.Equal(new[] { ".NET Core Hosting Bundle", "Memory", "Minimum Disk Space", "Disk Space Percentage", "Api Services Folder Access", "App Data Folder Access", "Package Folder Access" },
                items.Select(i => i.Name));
            Assert.All(items, i => Assert.True(i.Passed, i.Name + ": " + i.Information));
            Assert.Contains("Read/Write/Delete", items.Single(i => i.Name == "Api Services Folder Access").Information);
        }

        /// <summary>
        /// With the total fixed at 100,000 MB, 12,000 MB free is 12% and 150 MB is 0.15%. Memory
        /// and free space vary one at a time, and every failed item in a case must carry that
        /// case's severity.
        /// </summary>
        [Theory]
        [InlineData(8192, 50_000, true, PrerequisiteSeverity.ShowStopper)]
        [InlineData(1024, 50_000, false, PrerequisiteSeverity.Warning)]
        [InlineData(100, 50_000, false, PrerequisiteSeverity.ShowStopper)]
        [InlineData(8192, 12_000, false, PrerequisiteSeverity.Warning)]
        [InlineData(8192, 150, false, PrerequisiteSeverity.ShowStopper)]
        public void ACheckWarningIsAWarningAndAnErrorAShowStopper(int memoryMb, long freeMb, bool passed, PrerequisiteSeverity severity)
        {
            // Only memory and free space change here, while rights and .NET Core keep their
            // passing defaults.
            var failed = Run((ulong)memoryMb, freeMb).Where(i => !i.Passed).ToList();

            Assert.Equal(passed, failed.Count == 0);
            Assert.All(failed, i => Assert.Equal(severity, i.Severity));
        }

        [Fact]
        public void MissingFolderRightsAndAMissingHostingBundleStopTheInstall()
        {
            // Read alone fails the three folder checks and a missing .NET Core fails the bundle
            // check, while memory and disk still pass.
            var failed = Run(rights: FileSystemRights.Read, dotNetCore: false).Where(i => !i.Passed).ToList();

            Assert.Equal(new[] { ".NET Core Hosting Bundle", "Api Services Folder Access", "App Data Folder Access", "Package Folder Access" }, failed.Select(i => i.Name));
            Assert.All(failed, i => Assert.Equal(PrerequisiteSeverity.ShowStopper, i.Severity));
            // The failed list keeps the run order, so the bundle item comes first and carries the
            // download URL.
            Assert.Contains("https://dotnet.example/hosting.exe", failed[0].Information);
            Assert.Contains("does not have 'Read/Write/Delete' rights", failed[1].Information);
        }

        [Fact]
        public void ThePreInstallStepTurnsOnNetTcpPortSharing()
        {
            var started = new List<string>();
            var services = Fake<IInstallServicesEngine>.Of(("RunService", a => { started.Add((string)a[0]); return null; }));
            // The pre-install step is given only the services engine, so the other dependencies
            // are null.
            var engine = new PrerequisitesEngine(new StubServiceCheckManager(), Fake<ILogger>.Of(), null, null, null, null, services);

            new PrerequisitesManager(engine, Fake<ILogger>.Of()).PerformPrerequisitesOperations();

            Assert.Equal(new[] { "NetTcpPortSharing" }, started);
        }
    }
}
