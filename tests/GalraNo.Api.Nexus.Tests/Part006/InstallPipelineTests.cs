/*
 * Runs the assembled Edge install pipeline end to end and checks what each path leaves behind: the
 * registered service and its names, the written configuration file, the database options and the
 * install record's node list. The failure cases set an exception on the in-memory service manager,
 * then check that the steps before the failure are reverted in reverse order. The uninstall cases
 * run the uninstall list through a ProcessComponent's Revert. The last test builds the EF6 context
 * without a server to check the connection it opens. Each test has its own pipeline, disposed
 * afterwards.
 */
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.DataAccess.Context;
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;
using GalraNo.Api.Common.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>The install pipeline (with the package download's happy path) runs its ordered steps, reverts on failure, uninstalls in its order.</summary>
    public sealed class InstallPipelineTests : IDisposable
    {
        private readonly InstallPipeline _pipeline = new();

        public void Dispose() => _pipeline.Dispose();

        /// <summary>
        /// The folder the install is expected to create: the drive, a fixed path, the instance
        /// name, the product and the version the API offers.
        /// </summary>
        private string ServiceFolder => _pipeline.Drive + @"GalraNo\ApiServices\SQL01.INST.EHR\GalraNo.Api.Edge\1.0.0";
        /// <summary>
        /// Instance name, product and version separated by spaces, the form the in-memory service
        /// manager's lookup pattern matches.
        /// </summary>
        private const string ServiceName = "SQL01.INST.EHR GalraNo.Api.Edge 1.0.0";

        /// <summary>
        /// Reads the first API instance's node list from the install record stored under Nexus and
        /// InstallConfiguration; throws if no record was stored.
        /// </summary>
        private IEnumerable<string> InstalledApiNodes() =>
            JObject.Parse(_pipeline.Db.Option("Nexus", "InstallConfiguration"))["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"].Values<string>();

        [Fact]
        public async Task InstallsAServiceThroughItsOrderedSteps()
        {
            await _pipeline.ActivateSite();
            using var context = _pipeline.Context();

            var result = await _pipeline.Provider.BeginInstallation(context, new CancellationTokenSource());

            // On failure, the assertion message joins every exception's details.
            Assert.False(result.HasInstallationFailed, string.Join("; ", result.Exceptions.Select(e => e.Details)));
            var steps = _pipeline.Order.OrderedInstallList.Select(s => s.InstallMessage).Where(m => m != null).ToList();
            // The first time each step's install message appears, the messages come in step order.
            // The filter and Distinct allow repeats and other messages in between.
            Assert.Equal(steps, _pipeline.Progress.Messages.Where(steps.Contains).Distinct());
            // "Main" from App.config, its #-values decrypted; the licensed name as the database gives it.
            Assert.Equal(@"sql01\inst EHR apiuser S3cret!", Assert.Single(_pipeline.Db.ServerNameQueries));

            var (service, executable) = Assert.Single(_pipeline.Scm.Services);
            Assert.Equal(ServiceName, service.Name);
            Assert.Equal(Path.Combine(ServiceFolder, "GalraNo.Api.Edge.Host.Service.exe"), executable);
            // Exactly one install call, with the account written as domain\name and the password
            // quoted so its space is kept.
            Assert.Equal($"install {ServiceName} -username \"CORP\\svc\" -password \"p w\"", Assert.Single(_pipeline.Scm.Calls));
            // The names are the ones 006's ServiceInformationHelper and 001's engine and environment list look for.
            Assert.Matches(@"\bSQL01.INST.EHR\b \bGalraNo.Api.Edge\b [\d.]+", service.DisplayName);
            Assert.Matches(@"GalraNo( ?)(\[)([^\s]+)( ?)((([^\.]+)(.?)Api(.?)([^\s]+)))( ?)(\d*.\d*.\d*.\d*)(\])", service.DisplayName);
            // The second space-separated word of the display name, without its leading bracket, is
            // the instance name.
            Assert.Equal("SQL01.INST.EHR", service.DisplayName.Split(' ')[1].Remove(0, 1));

            var config = File.ReadAllText(Path.Combine(ServiceFolder, "GalraNo.Api.Edge.Host.Service.exe.config"));
            Assert.Contains("key=\"PathPrefix\" value=\"SQL01.INST.EHR/GalraNo.Api.Edge/1.0.0\"", config);
            Assert.Contains($"key=\"SiteId\" value=\"{_pipeline.SiteId}\"", config);
            Assert.Contains("key=\"DisableSqlNotifications\" value=\"true\"", config);
            // The user id is written in its #-prefixed encrypted form, not as plain text.
            Assert.Contains("User Id=#UNjBhlBcgjfY2geK1rO1wQ==", config);
            // The database update step is expected to store an INSTALLED DATE option under EDGE.
            Assert.NotNull(_pipeline.Db.Option("EDGE", "INSTALLED DATE"));
            Assert.Equal(new[] { Environment.MachineName }, InstalledApiNodes());
        }

        [Fact]
        public async Task AFailingStepRevertsTheStepsBeforeItUntilTheServiceIsFoundAbsent()
        {
            await _pipeline.ActivateSite();
            // Makes ServiceInstallationStep fail after its install call has been recorded.
            _pipeline.Scm.InstallFailure = new InvalidOperationException("sc.exe failed");
            using var context = _pipeline.Context();
            var cancellation = new CancellationTokenSource();

            var result = await _pipeline.Provider.BeginInstallation(context, cancellation);

            Assert.True(result.HasInstallationFailed);
            Assert.Equal("sc.exe failed", Assert.Single(result.Exceptions).Details);
            // A failed run cancels the cancellation source it was given.
            Assert.True(cancellation.IsCancellationRequested);
            // Everything from the first " -" on is cut off, so only the action and the service
            // name are compared.
            Assert.Equal(new[] { "install " + ServiceName, "uninstall " + ServiceName }, _pipeline.Scm.Calls.Select(c => c.Split(" -")[0]));
            // The service folder still exists, but the revert's cleanup has emptied it.
            Assert.Empty(Directory.GetFileSystemEntries(ServiceFolder));
            Assert.Null(_pipeline.Db.Option("EDGE", "INSTALLED DATE"));
            // Back from the failed step to ReportServiceIsAlreadyInstalledStep, which finds no service and ends the revert.
            Assert.Equal(new[] { "Installing Service", "Uninstalling Service", null, "Waiting For Other Services To Uninstall", null, "Cleaning Up Directory", "Retrieving Path Of Service", null, "Service Is Already Uninstalled. Please Wait For Installer To Reload." },
                _pipeline.Progress.Messages.SkipWhile(m => m != "Installing Service"));
        }

        [Fact]
        public async Task AnInstalledServiceStopsTheRunWithoutARevert()
        {
            await _pipeline.ActivateSite();
            // A service already registered under the expected name, at another path, makes the run
            // stop at ReportServiceIsAlreadyInstalledStep.
            _pipeline.Scm.Services.Add((new() { Name = ServiceName, DisplayName = $"GalraNo [{ServiceName}]" }, "/elsewhere/GalraNo.Api.Edge.Host.Service.exe"));
            using var context = _pipeline.Context();

            var result = await _pipeline.Provider.BeginInstallation(context, new CancellationTokenSource());

            Assert.False(result.HasInstallationFailed);
            Assert.Empty(_pipeline.Scm.Calls);
            // No package was extracted, so the folder was never created.
            Assert.False(Directory.Exists(ServiceFolder));
            Assert.Equal("Service Is Already Installed. Please Wait For Installer To Reload.", _pipeline.Progress.Messages.Last());
        }

        [Fact]
        public async Task UninstallRunsItsOrderAndStopsOnceTheServiceIsGone()
        {
            await _pipeline.ActivateSite();
            using (var context = _pipeline.Context())
                await _pipeline.Provider.BeginInstallation(context, new CancellationTokenSource());
            // A logs folder added after the install, which the uninstall is expected to keep while
            // removing everything else.
            Directory.CreateDirectory(Path.Combine(ServiceFolder, "logs"));
            // After clearing, the message list holds only the uninstall's messages.
            _pipeline.Progress.Messages.Clear();

            // Uninstalling is a Revert over the uninstall list, with IsUninstall set on the
            // context.
            var uninstall = new ProcessComponent(_pipeline.Progress, new NullLogger()) { Components = _pipeline.Order.OrderedUninstallList };
            using (var context = new Common.Models.InstallStepsContext(_pipeline.Edge) { IsUninstall = true })
                Assert.Equal(OperationStatus.Success, (await uninstall.Revert(context)).Status);

            Assert.Equal(_pipeline.Order.OrderedUninstallList.Select(s => s.UninstallMessage), _pipeline.Progress.Messages);
            Assert.Empty(_pipeline.Scm.Services);
            Assert.Equal(new[] { Path.Combine(ServiceFolder, "logs") }, Directory.GetFileSystemEntries(ServiceFolder));
            Assert.Null(_pipeline.Db.Option("EDGE", "INSTALLED DATE"));
            Assert.Empty(InstalledApiNodes());

            // A second uninstall finds no service and must make no further service manager calls.
            var calls = _pipeline.Scm.Calls.Count;
            using (var context = new Common.Models.InstallStepsContext(_pipeline.Edge) { IsUninstall = true })
                await uninstall.Revert(context);
            Assert.Equal(calls, _pipeline.Scm.Calls.Count);
        }

        [Fact]
        public async Task AFailedRegularUninstallGoesOnToDeleteTheService()
        {
            await _pipeline.ActivateSite();
            using (var context = _pipeline.Context())
                await _pipeline.Provider.BeginInstallation(context, new CancellationTokenSource());
            // The regular uninstall now throws, so the step is expected to fall back to deleting
            // the service. DeleteService prefixes its arguments with delete, and those arguments
            // also start with delete, which gives "delete delete".
            _pipeline.Scm.UninstallFailure = new InvalidOperationException("damaged service");

            var uninstall = new ProcessComponent(_pipeline.Progress, new NullLogger()) { Components = _pipeline.Order.OrderedUninstallList };
            using (var context = new Common.Models.InstallStepsContext(_pipeline.Edge) { IsUninstall = true })
                Assert.Equal(OperationStatus.Success, (await uninstall.Revert(context)).Status);

            Assert.Contains(_pipeline.Scm.Calls, c => c.StartsWith("delete delete"));
            Assert.Empty(_pipeline.Scm.Services);
        }

        [Fact]
        public void TheInstallContextOpensTheMainDatabaseThroughEf6sSqlClient()
        {
            // No SQL Server here: EF6 builds its model through its SQL Server provider but does not run its database initializer.
            System.Data.Entity.Database.SetInitializer<InstallContext>(null);
            using var context = new InstallContext(new DatabaseConnectionConfigManager(new EncryptionProvider()));

            var connection = Assert.IsType<System.Data.SqlClient.SqlConnection>(context.Database.Connection);
            // The data source keeps the case the configuration gives it; only DetermineServerName
            // returns it upper-cased.
            Assert.Equal((@"sql01\inst", "EHR"), (connection.DataSource, connection.Database));
            Assert.Equal("apiuser", new System.Data.SqlClient.SqlConnectionStringBuilder(connection.ConnectionString).UserID);
        }
    }
}
