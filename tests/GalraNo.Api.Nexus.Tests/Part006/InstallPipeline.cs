/*
 * Assembles the Edge service's full install pipeline from its real steps, managers and data
 * access. The Windows service control manager and the EHR database are replaced by in-memory
 * classes, and the management API is served locally. The constructor seeds the database with the
 * site id and a product version, builds the Edge service, and builds the install and uninstall
 * managers over one shared in-memory service manager. It then hands the steps to InstallStepsOrder
 * in a fixed order. Tests call ActivateSite when they need a version offered and Context for each
 * run, then read back the recorded progress messages, service calls and database options.
 * Disposing stops the API server and deletes the temporary drive.
 */
using System.Net.Http.Json;
using System.Security;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using GalraNo.Api.Common.Authentication;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.DataAccess.Repository;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Factories;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation;
using GalraNo.Api.Nexus.Common.Installation.Engines;
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;
using GalraNo.Api.Nexus.Common.Installation.Managers;
using GalraNo.Api.Nexus.Common.Installation.Providers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Stubs.ManagementApi;
using StructureMap;
using ServiceType = GalraNo.Api.Nexus.Common.Enums.ServiceType;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>
    /// 006's install pipeline for the Edge service, joined as 001 joins it, against the management
    /// API stand-in. Only what can't run here is replaced, through the interfaces the steps take:
    /// the Windows service control manager and the EHR database (SQL Server).
    /// </summary>
    internal sealed class InstallPipeline : IDisposable
    {
        /// <summary>
        /// A fresh id per pipeline, both stored as the database's SiteId option and activated at
        /// the API, so the two always match.
        /// </summary>
        public Guid SiteId { get; } = Guid.NewGuid();
        /// <summary>
        /// Port 0 asks for any free port. BaseUrl is then used both for the environment and for the
        /// activation call.
        /// </summary>
        public RunningManagementApi Api { get; } = ManagementApiServer.Start(0);
        /// <summary>
        /// Ends with a separator because paths are appended directly onto it, as the tests'
        /// ServiceFolder does.
        /// </summary>
        public string Drive { get; } = Directory.CreateTempSubdirectory().FullName + "/";
        public InMemoryServiceControlManager Scm { get; } = new();
        public InMemoryEhrDatabase Db { get; } = new();
        public RecordedProgress Progress { get; } = new();
        public ApiEdgeService Edge { get; }
        public InstallManager InstallManager { get; }
        public IInstallStepsOrder Order { get; }
        public IInstallProvider Provider { get; }

        public InstallPipeline()
        {
            var logger = new NullLogger();
            var environment = new StandInEnvironment(Api.BaseUrl + "/");
            // The container hands back this same in-memory database as the repository, so writes
            // made by the steps are visible to the tests through Db.
            var dataAccess = new InstallDataAccess(new Container(c => c.For<IInstallRepository>().Use(Db)), null);
            var configurationHelper = new InstallConfigurationHelper(environment);
            // The SiteId option under instance NexusPLSR holds the site id that is used when a
            // version request has none.
            Db.Options.Add(new ConfigurationOption { AppName = "API", InstanceName = "NexusPLSR", KeyName = "SiteId", OptionValue = SiteId.ToString() });
            // A single version record with product id PKG, so version lookups against the database
            // find exactly one entry.
            Db.Versions.Add(new Common.Models.Version { ProductId = "PKG", VersionNumber = "5.9.1.100", CreateTimestamp = DateTime.Now });

            Edge = new ApiEdgeService(logger, new ConfigurationFileProvider(logger), new PortFinderHelper(), Db, dataAccess, configurationHelper,
                new SecureStringEncryptionProvider(new EncryptionProvider()), environment);
            var services = new List<IGalraNoService> { Edge };
            // The one in-memory service manager fills the engine and helper roles here, and it is
            // passed twice to the uninstall manager. As a result, installs, lookups and uninstalls
            // all see the same list of services.
            InstallManager = new InstallManager(logger, Progress, environment, dataAccess, Scm,
                new InternalAuthorization(new AuthorizationProvider(new SignatureProvider())));
            var uninstallManager = new UninstallManager(logger, Scm, Scm, services);

            // The steps are passed in this order. When one fails, the steps before it are reverted
            // in reverse, which InstallPipelineTests checks by the progress messages.
            Order = new InstallStepsOrder(
                new WaitForServicesToInstallStep(services),
                new DatabaseCredentialsStep(new ConfigurationUtils(new DatabaseConnectionConfigManager(new EncryptionProvider()), Db)),
                new CreateWindowsServiceManagerConfigurationStep(new WindowsServiceManagerConfiguration()),
                new GetInstalledServiceInformationStep(Scm, Progress),
                new ReportCompletionStep(),
                new ExtractPackagesStep(logger, Progress, InstallManager, uninstallManager),
                new ReportServiceIsAlreadyInstalledStep(Progress),
                new CreateProductVersionRequestStep(dataAccess),
                new RequestVersionToInstallStep(InstallManager, dataAccess),
                new GetServicePathStep(InstallManager, Scm),
                new CreateArgumentsStep(),
                new PreInstallEditConfigurationFileStep(),
                new ServiceInstallationStep(logger, Progress, InstallManager, uninstallManager),
                new PostInstallEditConfigurationFileStep(),
                new UpdateDatabaseStep(dataAccess, configurationHelper),
                new ExternalProcessConfigurationStep());
            // The factory receives the same progress recorder, so messages from the provider and
            // from the steps land in one list.
            Provider = new InstallProvider(new ProcessComponentFactory(Order, Progress, logger));
        }

        /// <summary>Activates the site at the stand-in, which offers versions only to active sites.</summary>
        public async Task ActivateSite()
        {
            // The request carries fixed header values. EnsureSuccessStatusCode makes a refused
            // activation throw here, instead of showing up later as a missing version.
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "signed");
            http.DefaultRequestHeaders.Add("X-NG-Date", "now");
            var response = await http.PostAsJsonAsync($"{Api.BaseUrl}/api/sites/activate?id={SiteId}", new { SiteId, Gcn = "1234", ClientName = "Client", AuthKey = "key" });
            response.EnsureSuccessStatusCode();
        }

        /// <summary>A context as 001's InstallProvider makes it, for a domain account.</summary>
        public InstallStepsContext Context()
        {
            // The password holds a space, so the tests can check that it is quoted in the install
            // arguments.
            var password = new SecureString();
            foreach (var c in "p w") password.AppendChar(c);
            // Account type 1 with a domain and a name is expected to produce the username as
            // DOMAIN\name in the install call's arguments.
            return new InstallStepsContext(Edge)
            {
                DomainAccountCredentials = new DomainAccountCredentials { ServiceAccountType = 1, ServiceAccountDomain = "CORP", ServiceAccountName = "svc", ServiceAccountPassword = password },
                AuthorizationKey = "key",
                InstallationDrive = Drive
            };
        }

        public void Dispose()
        {
            Api.Dispose();
            Directory.Delete(Drive, true);
        }
    }

    /// <summary>
    /// Windows' service control manager in memory: what InstallEngine registers, UninstallEngine
    /// removes and ServiceInformationHelper finds (by the helper's own name pattern). Folder
    /// cleanup and process kills are the real UninstallEngine's.
    /// </summary>
    internal sealed class InMemoryServiceControlManager : IServiceInformationHelper, IInstallEngine, IUninstallEngine
    {
        /// <summary>
        /// A real UninstallEngine does the file and process work this class forwards, so folder
        /// cleanup really deletes files on the temporary drive.
        /// </summary>
        private readonly UninstallEngine _engine = new UninstallEngine(new NullLogger());
        /// <summary>
        /// Each registered service together with the executable path it was installed from;
        /// GetServiceDirectory derives the folder from that path.
        /// </summary>
        public List<(ServiceInfo Info, string Executable)> Services { get; } = new();
        /// <summary>
        /// Every install, uninstall and delete request, in order. Each one is recorded even when it
        /// then fails, so a failed install still shows as attempted.
        /// </summary>
        public List<string> Calls { get; } = new();
        /// <summary>
        /// When set, every install throws this exception after recording the call, and nothing is
        /// registered.
        /// </summary>
        public Exception InstallFailure { get; set; }
        /// <summary>
        /// When set, every uninstall throws this exception after recording the call, and the
        /// service stays registered.
        /// </summary>
        public Exception UninstallFailure { get; set; }

        public void InstallService(string servicePath, string serviceName, string displayName, bool isTopShelf, ServiceType serviceType, int progress, string additionalArguments = "")
        {
            Calls.Add($"install {serviceName} {additionalArguments}");
            if (InstallFailure != null) throw InstallFailure;
            // Registered services report Running; the name, display name and path come from the
            // caller.
            Services.Add((new ServiceInfo { Name = serviceName, DisplayName = displayName, Status = "Running" }, servicePath));
        }

        public void UninstallService(string serviceName, string servicePath, bool isTopShelf, string additionalArguments = "")
        {
            Calls.Add($"uninstall {serviceName}");
            if (UninstallFailure != null) throw UninstallFailure;
            // Removes by name, and an absent name is not an error, so a second uninstall leaves
            // the list unchanged.
            Services.RemoveAll(s => s.Info.Name == serviceName);
        }

        public void DeleteService(string fileName, string arguments)
        {
            Calls.Add($"delete {arguments}");
            // Removes a service only when the arguments read exactly delete followed by its name
            // in double quotes. Any other form is recorded but removes nothing.
            Services.RemoveAll(s => arguments == $"delete \"{s.Info.Name}\"");
        }
        public void CleanUpDirectory(string path) => _engine.CleanUpDirectory(path);
        public void KillProcess(string processName) => _engine.KillProcess(processName);

        /// <summary>
        /// Builds a new list on each call, so callers can't change the registered services through
        /// it.
        /// </summary>
        public List<ServiceInfo> GetServices() => Services.Select(s => s.Info).ToList();
        public List<ServiceInfo> LoadServices() => GetServices();
        /// <summary>
        /// Returns the first service whose name holds the escaped licensed server name and the
        /// database joined by a dot, then a space, the gateway name, a space and a dotted version,
        /// as in InstallPipelineTests' ServiceName. The unescaped dots in the pattern match any
        /// character, case is ignored and siteId is not used.
        /// </summary>
        public ServiceInfo GetServiceInformation(string gatewayName, string licensedServerNameEscaped, string database, string siteId) =>
            GetServices().FirstOrDefault(a => Regex.IsMatch(a.Name, @"\b" + licensedServerNameEscaped + @"." + database + @"\b \b" + gatewayName + @"\b [\d.]+", RegexOptions.IgnoreCase));
        /// <summary>
        /// Single throws unless exactly one registered entry equals the given info.
        /// </summary>
        public string GetServiceDirectory(ServiceInfo serviceInfo) => Path.GetDirectoryName(Services.Single(s => s.Info == serviceInfo).Executable);
        public ServiceController GetServiceController(string serviceName) => null;
        /// <summary>
        /// Returns at once, since no service is ever pending here.
        /// </summary>
        public void WaitForUpdateServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string database, string siteId) { }
        public string GetCompanyName() => "GalraNo";
    }

    /// <summary>The EHR database in memory, behind the real InstallDataAccess and ConfigurationUtils.</summary>
    internal sealed class InMemoryEhrDatabase : IInstallRepository, IConfigurationUtilsDataAccess
    {
        /// <summary>
        /// Configuration options the steps read and write; tests look values up with Option.
        /// </summary>
        public List<ConfigurationOption> Options { get; } = new();
        public List<Common.Models.Version> Versions { get; } = new();
        public List<string> ServerNameQueries { get; } = new();

        /// <summary>
        /// Returns a snapshot, so a step that adds or removes options while enumerating the query
        /// does not change the list being enumerated.
        /// </summary>
        public IQueryable<ConfigurationOption> GetConfigurationOptions() => Options.ToList().AsQueryable();
        public IQueryable<NxmdPractices> GetNxmdPractices() => Enumerable.Empty<NxmdPractices>().AsQueryable();
        public IQueryable<Practice> GetPractices() => Enumerable.Empty<Practice>().AsQueryable();
        public IQueryable<LicenseMasterEntry> GetLicenseMasterEntry() => Enumerable.Empty<LicenseMasterEntry>().AsQueryable();
        public IQueryable<Common.Models.Version> GetVersions() => Versions.AsQueryable();
        public DateTime GetServerTime() => DateTime.Now;
        /// <summary>
        /// Appends without replacing. Option expects each instance and key pair to be present at
        /// most once.
        /// </summary>
        public void AddOrUpdateDatabaseConfigurationOption(ConfigurationOption option) => Options.Add(option);
        public void RemoveConfigurationOption(ConfigurationOption option) => Options.Remove(option);
        public void Dispose() { }

        /// <summary>
        /// The value of the option with this instance and key, or null when there is none;
        /// SingleOrDefault throws if more than one matches.
        /// </summary>
        public string Option(string instanceName, string keyName) =>
            Options.SingleOrDefault(o => o.InstanceName == instanceName && o.KeyName == keyName)?.OptionValue;

        /// <summary>@@SERVERNAME of a named instance; records the credentials it was asked with.</summary>
        public string DetermineServerName(string serverName, string database, string userName, string password)
        {
            // Records each call with its plain credentials, so tests can check what the
            // credentials step decrypted and passed on.
            ServerNameQueries.Add($"{serverName} {database} {userName} {password}");
            // Upper-cases the name, so sql01\inst comes back as SQL01\INST.
            return serverName.ToUpper();
        }

        public string GetSiteId(string serverName, string database, string userName, string password) => throw new NotSupportedException();
        public bool CheckIfServiceBrokerIsEnabled(DatabaseConnectionComponents databaseSettings) => false;
    }

    /// <summary>
    /// Re-declaring IEnvironment maps the interface's AdminServiceUrl to this class's property,
    /// which hides the base one. Code holding a LocalEnvironment reference still sees the base
    /// value. The class returns itself as the current environment.
    /// </summary>
    internal sealed class StandInEnvironment : LocalEnvironment, IEnvironment, ICurrentEnvironment
    {
        public StandInEnvironment(string adminServiceUrl) => AdminServiceUrl = adminServiceUrl;
        public new string AdminServiceUrl { get; }
        public IEnvironment GetCurrentEnvironment() => this;
    }

    /// <summary>
    /// Keeps every reported message in order, including nulls from steps that report none.
    /// </summary>
    internal sealed class RecordedProgress : IProgress<ProgressReporting>
    {
        public List<string> Messages { get; } = new();
        public void Report(ProgressReporting value)
        {
            // The lock covers reports that may arrive from several threads at once.
            lock (Messages) Messages.Add(value.Message);
        }
    }
}
