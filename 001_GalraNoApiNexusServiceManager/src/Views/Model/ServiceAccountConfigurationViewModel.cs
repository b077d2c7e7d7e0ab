/*
 * Runs the wizard page that picks the Windows account the API service runs under. Initialize loads
 * the stored service-account settings for the cached instance name and wires the password
 * commands. If the API service is installed, it also starts a background query to the local API's
 * access-rights endpoint, whose result sets three status strings. NextPage calls Next, which
 * validates the account's credentials and document-location permissions, asks for confirmation,
 * then stops the Windows service, rewrites its logon, restarts it, saves settings and reports
 * whether the credentials are valid for the site. Initialize must run before the commands or
 * SvcAcctInfo are used.
 */
using GalraNo.Api.Nexus.ServiceManager.Views.View;
using System;
using System.Collections.Generic;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using AccountType = GalraNo.Api.Nexus.Common.Enums.AccountType;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using Environment = System.Environment;
using HttpStatusCode = System.Net.HttpStatusCode;
using MessageBox = System.Windows.Forms.MessageBox;
using GalraNo.Api.Nexus.Installer.SecurityHelper.Client;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Bindable properties raise PropertyChanged by hand in every setter, even when the new value
    /// equals the old one.
    /// </summary>
    public class ServiceAccountConfigurationViewModel : IServiceAccountConfigurationViewModel, IViewModelInitializer<string>, IDisposable
    {
        private readonly IDatabaseEngine _databaseEngine;
        private readonly INavigationProvider _navigationProvider;
        private readonly ISettingsFactory _settingsFactory;
        private readonly IVolatileCache _volatileCache;
        private readonly ILogger _logger;
        private readonly IInstallServicesManager _installServicesManager;
        private readonly IServiceInformationEngine _serviceInformationEngine;
        private readonly IApiEdgeService _apiService;
        private readonly ISecureStringEncryptionProvider _encryptionProvider;
        private readonly INewEnvironment _newEnvironment;
        private readonly IPropertyTrimmer _propertyTrimmer;
        private readonly ISiteActivationManager _siteActivationManager;

        public ServiceAccountConfigurationViewModel(
            IVolatileCache volatileCache,
            ISettingsFactory settingsFactory,
            IDatabaseEngine databaseEngine,
            INavigationProvider navigationProvider,
            ILogger logger,
            IServiceInformationEngine serviceInformationEngine,
            IApiEdgeService apiService,
            IInstallServicesManager installServicesManager,
            ISecureStringEncryptionProvider encryptionProvider,
            INewEnvironment newEnvironment,
            IPropertyTrimmer propertyTrimmer,
            ISiteActivationManager siteActivationManager
            )
        {
            _volatileCache = volatileCache;
            _settingsFactory = settingsFactory;
            _databaseEngine = databaseEngine;
            _navigationProvider = navigationProvider;
            _logger = logger;
            _serviceInformationEngine = serviceInformationEngine;
            _apiService = apiService;
            _installServicesManager = installServicesManager;
            _encryptionProvider = encryptionProvider;
            _newEnvironment = newEnvironment;
            _propertyTrimmer = propertyTrimmer;
            // The security provider is created here, not injected, so this instance owns it and
            // releases it in Dispose.
            _provider = new SecurityServiceProvider();
            _siteActivationManager = siteActivationManager;
        }

        /// <summary>
        /// The three status properties hold one of these keywords instead of a bool, so a single
        /// string can express loading, pass, fail, unknown, retry-while-starting and needs-upgrade.
        /// </summary>
        private const string LOADING_KEY_WORD = "TimerSandEmpty";
        private const string CHECK_KEYWORD = "check";
        private const string CLOSE_KEYWORD = "close";
        private const string QUESTION_KEYWORD = "help";
        private const string RELOAD_KEYWORD = "reload";
        private const string UPGRADE_KEYWORD = "ChevronDoubleUp";

        /// <summary>
        /// The statuses start in the loading state and stay there until the background
        /// access-rights check, or an error in it, replaces them.
        /// </summary>
        private string _hasRestrictedLocations = LOADING_KEY_WORD;
        private string _isAdministrator = LOADING_KEY_WORD;
        private string _isConnectedToDatabase = LOADING_KEY_WORD;

        /// <summary>
        /// The default Visibility value is Visible, so details are shown until Initialize decides
        /// otherwise.
        /// </summary>
        private System.Windows.Visibility _serviceAccountDetails;
        private Visibility _capsLockVisibility = Visibility.Hidden;
        private IServiceAccount _svcAcctInfo;
        private string _errors;
        private bool _fieldsEnabled;
        private bool _processing;
        /// <summary>
        /// When true, ValidateServiceAccount returns success at once, so Next skips the credential
        /// check, the logon-right grant and the permission scan.
        /// </summary>
        private bool _bypassDocumentPermissions;

        private SecurityServiceProvider _provider;
        private string _message;
        private Visibility _skipButtonVisibility;

        public string HasRestrictedLocations
        {
            get => _hasRestrictedLocations;
            set
            {
                _hasRestrictedLocations = value;
                // Property names are passed as literal strings, so renaming a property also means
                // updating its string here.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasRestrictedLocations"));
            }
        }

        public Visibility ServiceAccountDetails
        {
            get => _serviceAccountDetails;
            set
            {
                _serviceAccountDetails = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ServiceAccountDetails"));
            }
        }

        public string IsConnectedToDatabase
        {
            get => _isConnectedToDatabase;
            set
            {
                _isConnectedToDatabase = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnectedToDatabase"));
            }
        }

        public string IsAdministrator
        {
            get => _isAdministrator;
            set
            {
                _isAdministrator = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAdministrator"));
            }
        }

        public bool BypassDocumentPermissions
        {
            get => _bypassDocumentPermissions;
            set
            {
                _bypassDocumentPermissions = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BypassDocumentPermissions"));
            }
        }

        public string Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Errors"));
            }
        }

        /// <summary>
        /// Both the getter and the setter run the trimmer.
        /// </summary>
        public IServiceAccount SvcAcctInfo
        {
            get => _propertyTrimmer.Trimmer(_svcAcctInfo);
            set
            {
                _svcAcctInfo = _propertyTrimmer.Trimmer(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SvcAcctInfo"));
            }
        }
        /// <summary>
        /// Both commands stay null until Initialize assigns them.
        /// </summary>
        public ICommand SecurePasswordCommand { get; set; }
        public ICommand LoadPasswordCommand { get; set; }

        /// <summary>
        /// Nulling the field makes a second Dispose a no-op, and ValidateServiceAccount needs
        /// _provider, so Next must not run after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_provider is not null)
            {
                _provider.Dispose();
                _provider = null;
            }
        }

        public Visibility CapsLockVisibility
        {
            get => _capsLockVisibility;
            set
            {
                _capsLockVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CapsLockVisibility"));
            }
        }

        public Visibility SkipButtonVisibility
        {
            get => _skipButtonVisibility;
            set
            {
                _skipButtonVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SkipButtonVisibility"));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public bool FieldsEnabled
        {
            get => _fieldsEnabled;
            set
            {
                _fieldsEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FieldsEnabled"));
            }
        }

        /// <summary>
        /// Processing is true only while Next runs. Any exception is shown through Errors and
        /// logged instead of escaping. Navigation to the notification page happens only when Next
        /// returns true, and only after Processing has been reset.
        /// </summary>
        public async Task NextPage()
        {
            Processing = true;
            bool hasSucceeded = false;

            try
            {
                hasSucceeded = await Next();
            }
            catch (Exception ex)
            {
                Errors = ex.Message;
                _logger.Error(ex);
            }
            finally
            { Processing = false; }

            if (hasSucceeded)
            {
                _navigationProvider.Load<ClientNotification>();
            }
        }

        public async Task SkipPage()
        {
            // The page load is marshalled onto the UI dispatcher. Dispatcher.Invoke blocks the
            // pool thread until the UI thread has run the load.
            await Task.Run(() => Application.Current.Dispatcher.Invoke(() => _navigationProvider.Load<ClientNotification>()));
        }

        /// <summary>
        /// When a new environment is being added, the wizard returns to the Gcn view. Otherwise it
        /// returns to Operation and passes this view model's interface name as the string argument.
        /// </summary>
        public async Task Back()
        {
            if (_newEnvironment.AddNewEnvironment)
            {
                await Task.Run(() => Application.Current.Dispatcher.Invoke(() => _navigationProvider.Back<View.Gcn>()));
            }
            else
            {
                await Task.Run(() => Application.Current.Dispatcher.Invoke(() => _navigationProvider.Back<Operation, string>("IServiceAccountConfigurationViewModel")));
            }
        }

        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Processing"));
            }
        }

        /// <summary>
        /// Initialises the view model.
        /// </summary>
        public void Initialize(params string[] data)
        {
            // Statuses are reset on every Initialize, so results from an earlier visit are not
            // shown while the new check runs.
            IsConnectedToDatabase = LOADING_KEY_WORD;
            HasRestrictedLocations = LOADING_KEY_WORD;
            IsAdministrator = LOADING_KEY_WORD;
            bool errorOccurred = false;
            Processing = true;
            try
            {
                string instanceName = _volatileCache.InstanceName;
                // Settings are fetched or created for the instance name, but they are registered
                // back with the factory only when that name is not blank.
                SvcAcctInfo = _settingsFactory.GetOrCreateSetting<IServiceAccount>(instanceName);

                if (!string.IsNullOrWhiteSpace(instanceName))
                    _settingsFactory.StoreSettingInstance(SvcAcctInfo, instanceName);

                // The previous SecureString is disposed before it is replaced. The parameter must
                // be a PasswordBox, or the cast throws InvalidCastException.
                SecurePasswordCommand = new DelegateCommand(parameter =>
                {
                    SvcAcctInfo.ServiceAccountPassword?.Dispose();
                    SvcAcctInfo.ServiceAccountPassword = ((PasswordBox)parameter).SecurePassword;
                });
                // The stored password is pushed into the box. A null or zero-length password
                // clears the box instead.
                LoadPasswordCommand = new DelegateCommand(parameter =>
                {
                    var password = SvcAcctInfo.ServiceAccountPassword;
                    if (password != null && password.Length > 0)
                        PasswordBoxHelper.SetSecurePassword((PasswordBox)parameter, password);
                    else
                        ((PasswordBox)parameter).Clear();
                });
                // A null result means the API service is not installed. The skip button and
                // details are then hidden, and the statuses keep the loading keyword.
                ServiceInfo apiService = _serviceInformationEngine.GetServiceInformation(_apiService.GatewayProductName);
                ServiceAccountDetails = Visibility.Visible;
                if (apiService is not null)
                {
                    _logger.Info("API Service available");
                    SkipButtonVisibility = Visibility.Visible;
                    // This call returns without waiting, so the finally block below runs before
                    // the check finishes. The check's results arrive later through the status
                    // properties and Errors.
                    TestExistingServiceAccountCredentials(apiService);
                }
                else
                {
                    _logger.Info("API Service not available");
                    SkipButtonVisibility = Visibility.Hidden;
                    ServiceAccountDetails = Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                Errors = ex.Message;
                errorOccurred = true;
                _logger.Error(ex);
            }
            finally
            {
                Processing = false;
                // Errors is cleared only on success, so an exception message stays visible.
                if (!errorOccurred)
                    Errors = string.Empty;
            }
        }

        private void TestExistingServiceAccountCredentials(ServiceInfo apiService)
        {
            // The task is not awaited. Any failure inside it is logged and turns all three
            // statuses into the help keyword, and property changes are raised from a thread-pool
            // thread.
            Task.Run(async () =>
            {
                try
                {
                    using var client = new HttpClient();
                    var svcDirectory = _serviceInformationEngine.GetServiceDirectory(apiService);
                    string contextRoot = _apiService.GetContextRoot(svcDirectory);
                    var url = $"http://localhost:{_apiService.GetPortNumber(svcDirectory)}/{contextRoot}";
                    using var response = await client.GetAsync($"{url}/_api/access-rights").ConfigureAwait(false);
                    await ProcessApiLocationResponse(response).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    SetServiceAccountStatus(QUESTION_KEYWORD);
                }
            });
        }

        private async Task ProcessApiLocationResponse(HttpResponseMessage response)
        {
            // A null response leaves the statuses in the loading state.
            if (response is null)
            {
                return;
            }

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                using var reader = new System.IO.StreamReader(content);
                var data = await reader.ReadToEndAsync().ConfigureAwait(false);
                var accessRights = JsonConvert.DeserializeObject<AccessRights>(data);

                IsAdministrator = accessRights.IsAdministrator ? CHECK_KEYWORD : CLOSE_KEYWORD;
                IsConnectedToDatabase = accessRights.IsConnectionAvailable ? CHECK_KEYWORD : CLOSE_KEYWORD;
                // With a connection and two restricted paths the result is close; with a
                // connection and none it is check; without a connection it is help, whatever the
                // paths are.
                HasRestrictedLocations = accessRights.IsConnectionAvailable
                    ? accessRights.RestrictedPaths.Any()
                        ? CLOSE_KEYWORD
                        : CHECK_KEYWORD
                    : QUESTION_KEYWORD;
                // This is checked even without a connection. A null RestrictedPaths or a null
                // deserialized object throws here or above, and the caller's catch turns every
                // status into help.
                if (accessRights.RestrictedPaths.Any())
                {
                    var errorMessage = new StringBuilder();
                    errorMessage.AppendLine("The account attached to the API has restricted access to the following locations:");
                    foreach (var path in accessRights.RestrictedPaths.ToList())
                    {
                        errorMessage.AppendLine(path);
                    }
                    Errors = errorMessage.ToString();
                }
            }
            else
            {
                // A 404 means the endpoint is absent and maps to upgrade. A 503 whose reason
                // phrase contains "starting" (a case-sensitive match) maps to reload. Every other
                // failure is logged and maps to help.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.NotFound:
                        SetServiceAccountStatus(UPGRADE_KEYWORD);
                        break;

                    case HttpStatusCode.ServiceUnavailable when
                        (response.ReasonPhrase?.Contains("starting") ?? false):
                        SetServiceAccountStatus(RELOAD_KEYWORD);
                        break;

                    default:
                        _logger.Error("Couldn't get a successful status code back from Edge while attempting to read access rights'");
                        _logger.Error(response.ReasonPhrase);
                        _logger.Error(response.StatusCode.ToString());
                        SetServiceAccountStatus(QUESTION_KEYWORD);
                        break;
                }
            }
        }

        /// <summary>
        /// All three statuses receive the same keyword, because an unsuccessful call gives no
        /// per-item detail.
        /// </summary>
        private void SetServiceAccountStatus(string keyword)
        {
            IsAdministrator = keyword;
            IsConnectedToDatabase = keyword;
            HasRestrictedLocations = keyword;
        }

        public async Task<bool> Next()
        {
            // An account type outside the AccountType enum fails silently, with no message. A
            // blank domain becomes "." for the local machine.
            if (!Enum.IsDefined(typeof(AccountType), SvcAcctInfo.ServiceAccountType)) return false;
            if (string.IsNullOrWhiteSpace(SvcAcctInfo.ServiceAccountDomain)) SvcAcctInfo.ServiceAccountDomain = ".";

            // Settings are registered with the factory before validation, so the entered values
            // are kept even if validation fails. SaveSettings runs only after a successful
            // restart.
            if (!string.IsNullOrWhiteSpace(_volatileCache.InstanceName)) _settingsFactory.StoreSettingInstance(SvcAcctInfo, _volatileCache.InstanceName);

            if (await ValidateServiceAccount(
                    (AccountType)SvcAcctInfo.ServiceAccountType,
                    SvcAcctInfo.ServiceAccountName,
                    SvcAcctInfo.ServiceAccountDomain,
                    SvcAcctInfo.ServiceAccountPassword).ConfigureAwait(false))
            {
                // When no API service is installed, a validated account is accepted without
                // touching any Windows service.
                var serviceName = _serviceInformationEngine.GetServiceInformation(_apiService.GatewayProductName)?.Name;
                if (string.IsNullOrWhiteSpace(serviceName))
                    return true;

                // Answering No keeps the user on this page.
                if (InstallerMessageBox.ShowMessage("Important note: This will restart the API causing calls to the API to be paused until completely restarted. Are you sure you want to continue?", "Are you sure you want to restart the API", MessageBoxButtons.YesNo) == DialogResult.No)
                    return false;

                // These defaults apply only to LocalSystem: user "LocalSystem", domain "." and an
                // empty password. Other types use the entered name, the password as plain text,
                // and "localhost" mapped to ".".
                string password = string.Empty;
                string domain = ".";
                string username = "LocalSystem";
                if ((AccountType)SvcAcctInfo.ServiceAccountType != AccountType.LocalSystem)
                {
                    password = _encryptionProvider.ConvertToUnsecureString(SvcAcctInfo.ServiceAccountPassword);
                    domain = "localhost".Equals(SvcAcctInfo.ServiceAccountDomain, StringComparison.OrdinalIgnoreCase)
                        ? "."
                        : SvcAcctInfo.ServiceAccountDomain;
                    username = SvcAcctInfo.ServiceAccountName;
                }

                using var service = new ServiceController(serviceName);
                // Each wait is capped at five minutes. A timeout throws from WaitForStatus and
                // lands in the catch below.
                var timeout = TimeSpan.FromMinutes(5);
                try
                {
                    // A start in progress is allowed to finish so the Running check below can stop
                    // the service cleanly.
                    if (service.Status == ServiceControllerStatus.StartPending)
                    {
                        Message = "Service has a pending start. Please wait.";
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }

                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        Message = "Please wait as we stop the service.";
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }

                    // The logon is rewritten after the stop, and the service is then started with
                    // the new account.
                    _installServicesManager.EditServiceConfig(serviceName, domain, username, password);

                    Message = "Please wait as we start the service";

                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                    _settingsFactory.SaveSettings();

                    // The flag is true for every account type except LocalSystem, where null is
                    // sent instead.
                    bool? isCredentialValid = true;

                    if ((AccountType)SvcAcctInfo.ServiceAccountType == AccountType.LocalSystem)
                    {
                        isCredentialValid = null;
                    }

                    //client id from the database
                    string clientId = _databaseEngine.GetSiteId();

                    // The site id must parse as a Guid. Otherwise the failure is logged, the flag
                    // is not sent, and Next still returns true.
                    if (!string.IsNullOrWhiteSpace(clientId) && Guid.TryParse(clientId, out var siteId))
                    {
                        await _siteActivationManager.UpdateIsServiceAccountCredentialValidFlag(siteId, "SuiteManager", isCredentialValid).ConfigureAwait(false);
                    }
                    else
                    {
                        _logger.Error("Invalid site id in database.");
                    }
                }
                catch (Exception ex)
                {
                    // If the failure left the service stopped, one restart is attempted. Only
                    // InvalidOperationException from that attempt is caught, so anything else
                    // escapes to NextPage.
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        try
                        {
                            Message = "Please wait as we start the service";
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        }
                        catch (InvalidOperationException invalidException)
                        {
                            _logger.Error(invalidException);
                        }
                    }
                    _logger.Error(ex);

                    // Yes lets the wizard move on even though the credentials were not applied.
                    return InstallerMessageBox.ShowMessage($"Was unable to update the service account credentials of the API service. Would you like to continue?{Environment.NewLine}Exception: {ex}", "Error occurred", MessageBoxButtons.YesNo) == DialogResult.Yes;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Steps run in this order: bypass, domain normalisation ("localhost" or blank becomes
        /// "."), getting a security service, the credential checks for NtAccount, then a scan of
        /// document locations for the Modify right. Returns true only if every location passes or
        /// the user accepts the shortfall.
        /// </summary>
        private async Task<bool> ValidateServiceAccount(AccountType type, string username, string domain, SecureString password)
        {
            Message = "Validating Service Account";
            if (BypassDocumentPermissions)
                return true;

            if (string.IsNullOrWhiteSpace(domain) || "localhost".Equals(domain, StringComparison.OrdinalIgnoreCase))
            {
                domain = ".";
            }

            // The flag asks the provider for a LocalSystem-flavoured service. The using statement
            // disposes that service when the method exits.
            using var service = await _provider.GetService(type == AccountType.LocalSystem).ConfigureAwait(false);
            if (type == AccountType.NtAccount)
            {
                // The logon-as-service right is granted before the credentials are validated, so
                // it is granted even when validation then fails.
                await service.AddLogonAsServiceRights(username, domain).ConfigureAwait(false);
                if (!await service.ValidateUserCredentialsSecurely(username, password, domain).ConfigureAwait(false))
                {
                    InstallerMessageBox.ShowMessage($"Invalid credentials provided for {username}.", "Invalid Credentials", MessageBoxButtons.OK);
                    return false;
                }
            }

            var locations = _databaseEngine.GetDocumentLocations();

            // With no document locations configured, the account passes after the credential
            // check.
            if (!locations.Any())
                return true;

            var restrictedLocations = new List<string>();

            foreach (var location in locations)
            {
                // Read is the fallback for account types other than LocalSystem and NtAccount.
                // Read lacks Modify, so every location counts as restricted for those types.
                var rights = System.Security.AccessControl.FileSystemRights.Read;
                switch (type)
                {
                    case AccountType.LocalSystem:
                        rights = await service.GetBuiltInEffectiveRights(location).ConfigureAwait(false);
                        break;

                    case AccountType.NtAccount:
                        rights = await service.GetEffectiveRightsSecurely(location, username, password, domain).ConfigureAwait(false);
                        break;
                }

                // Modify is a combined mask that includes read, execute, write and delete. All of
                // its bits must be present, so Read plus Write alone still fails because Delete is
                // missing.
                if ((rights & System.Security.AccessControl.FileSystemRights.Modify) != System.Security.AccessControl.FileSystemRights.Modify)
                {
                    restrictedLocations.Add(location);
                }
            }

            if (restrictedLocations.Any())
            {
                var accountName = username;
                if (type == AccountType.LocalSystem)
                    accountName = "Local System";

                // The restricted paths are passed as hyperlinks, not inside the text. Yes accepts
                // the account anyway.
                return InstallerMessageBox.ShowMessage($"The '{accountName}' account does not have Read and Write access to the following locations:{Environment.NewLine}{Environment.NewLine}Would you like to continue anyway?",
                    "Limited Access",
                    MessageBoxButtons.YesNo,
                    hyperLinks: restrictedLocations) == DialogResult.Yes;
            }
            return true;
        }
    }
}
