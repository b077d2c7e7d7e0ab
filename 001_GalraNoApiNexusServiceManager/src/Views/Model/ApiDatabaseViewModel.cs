/*
 * Drives a WPF page that collects database connection settings, lists the databases on a server
 * and validates the chosen one before moving on to licensing. Initialize builds the commands,
 * loads or creates the settings for the cached instance name, picks up a saved password and fills
 * the database list. The password command swaps the held SecureString and lists again.
 * DisplayEnvironmentType reads the site id and auth key from the chosen database and asks the
 * install provider for the environment type. NextPage runs the checks in Next, which stores
 * settings and cache values, rewrites app.config and then either confirms a forced install or
 * updates installed services and the environment type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.InstallationProviders;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using System.Configuration;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.Common.Models;
using Newtonsoft.Json;


namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Initialize must run before the page is used, because the commands and DbInfo are assigned
    /// only there; the data passed to Initialize is not read.
    /// </summary>
    public class ApiDatabaseViewModel : IApiDatabaseViewModel, INotifyPropertyChanged, IViewModelInitializer<string>
    {
        private readonly IVolatileCache _cache;
        private readonly IDatabaseEngine _databaseEngine;
        private readonly ISiteActivationManager _siteActivationManager;
        private readonly ILogger _logger;
        private readonly INavigationProvider _navigation;
        private readonly ISettingsFactory _settings;
        /// <summary>
        /// Holds the settings object behind DbInfo; DisplayEnvironmentType sets the instance flags
        /// on this field directly instead of going through the property.
        /// </summary>
        private IApiDatabase _dbinfo;
        private string _errors;
        /// <summary>
        /// The password for every database call. It is loaded from the saved settings or the cache,
        /// replaced by the password box, and made read-only once a listing starts.
        /// </summary>
        private SecureString _password;
        private Visibility _capsLockVisibility = Visibility.Hidden;
        private bool _processing;
        private ObservableCollection<string> _databaseComboBox;
        private string _message;
        private readonly IServiceInformationEngine _serviceInformationEngine;
        /// <summary>
        /// Server and user of the last listing that did not throw, or the values from Initialize;
        /// the saved database is reselected only while both still match the current ones.
        /// </summary>
        private string _previousServerName;
        private string _previousUserName;
        /// <summary>
        /// Set together by DisplayEnvironmentType. Next sends an environment-type update only when
        /// this differs from the chosen type and both the auth key and site id are present.
        /// </summary>
        private string? _previousEnvironmentType;
        private string? _authKey;
        private string? _siteId;
        private readonly INewEnvironment _newEnvironment;
        private readonly IMainWindowViewModel _mainWindowViewModel;
        private readonly IDatabaseConnectionStringEngine _databaseConnectionStringEngine;
        private readonly IEnumerable<IGalraNoService> _galraNoServices;
        private readonly IList<IEnvironment> _environments;
        private readonly IPropertyTrimmer _propertyTrimmer;
        private readonly IInstallProvider _installProvider;

        public ApiDatabaseViewModel(IEnumerable<IGalraNoService> galraNoServices, IDatabaseEngine databaseEngine,
            INavigationProvider navigationProvider, ISettingsFactory settings, IVolatileCache cache,
            ILogger logger, IServiceInformationEngine serviceInformationEngine, INewEnvironment newEnvironment, IMainWindowViewModel mainWindowViewModel, IDatabaseConnectionStringEngine databaseConnectionStringEngine, IList<IEnvironment> environments, IPropertyTrimmer propertyTrimmer, IInstallProvider installProvider, ISiteActivationManager siteActivationManager)
        {
            _databaseEngine = databaseEngine;
            _installProvider = installProvider;
            _logger = logger;
            _serviceInformationEngine = serviceInformationEngine;
            _newEnvironment = newEnvironment;
            _mainWindowViewModel = mainWindowViewModel;
            _databaseConnectionStringEngine = databaseConnectionStringEngine;
            _environments = environments;
            _propertyTrimmer = propertyTrimmer;
            _galraNoServices = galraNoServices;
            _navigation = navigationProvider;
            _settings = settings;
            _cache = cache;
            DatabaseComboBox = new ObservableCollection<string>();
            _siteActivationManager = siteActivationManager;
        }

        public string Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Errors)));
            }
        }

        public ICommand SecurePasswordCommand { get; set; }
        public ICommand LoadPasswordCommand { get; set; }


        public event PropertyChangedEventHandler? PropertyChanged;

        public Visibility CapsLockVisibility
        {
            get => _capsLockVisibility;
            set 
            { 
                _capsLockVisibility = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CapsLockVisibility)));
            }
        }

        /// <summary>
        /// Both reads and writes pass through the property trimmer, so bindings and callers always
        /// see the value the trimmer returns.
        /// </summary>
        public IApiDatabase DbInfo
        {
            get => _propertyTrimmer.Trimmer(_dbinfo);
            set
            { 
                _dbinfo = _propertyTrimmer.Trimmer(value);

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DbInfo)));
            }
        }

        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Processing)));
            }
        }

        public ObservableCollection<string> DatabaseComboBox
        {
            get => _databaseComboBox;
            set
            {
                _databaseComboBox = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DatabaseComboBox)));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        /// <summary>
        /// Returns without changes when credentials are incomplete, no database is chosen, or
        /// either site id or auth key comes back blank; the stored type, key and site id then keep
        /// their earlier values.
        /// </summary>
        public async Task DisplayEnvironmentType()
        {
            if (!ConnectionInfoValid()) return;

            if (string.IsNullOrWhiteSpace(DbInfo.Database)) return;

            var siteId = _databaseEngine.GetSiteId(DbInfo.ServerName, DbInfo.Database, DbInfo.UserName, _password);
            var authKey = _databaseEngine.GetAuthKey(DbInfo.ServerName, DbInfo.Database, DbInfo.UserName, _password);

            if (string.IsNullOrWhiteSpace(siteId) || string.IsNullOrWhiteSpace(authKey)) return;
            
            // The code after this await may continue on a thread-pool thread.
            var siteInfo = await _installProvider.GetEnvironmentType(siteId, authKey).ConfigureAwait(false);

            // A null answer from the provider is treated as an empty type, which clears both
            // instance flags below.
            var envType = string.Empty;
            if (siteInfo != null)
                envType = siteInfo.EnvironmentType;
            else
                _logger.Info("Site Info is null");

            // These are stored even when the type is empty, so Next compares against an empty
            // previous type in that case.
            _previousEnvironmentType = envType;
            _authKey = authKey;
            _siteId = siteId;

            // Matching ignores case, so "Production" and "PRODUCTION" both set the production
            // flag; any other non-empty value, such as "Staging", sets the non-production flag.
            if (envType?.ToLower() == "production")
            {
                _dbinfo.ProdInstance = true;
            }
            else if (!string.IsNullOrEmpty(envType))
            {
                _dbinfo.NonProductionInstance = true;
            }
            else
            {
                _dbinfo.ProdInstance = _dbinfo.NonProductionInstance = false;
            }

            // The flags are written on the settings object, so the page is told to read DbInfo
            // again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DbInfo)));

        }

        /// <summary>
        /// Clears the list, stops early when credentials are incomplete, then lists the databases
        /// on a worker thread and refills the list on the UI thread. The finally block always
        /// resets Processing and clears Errors unless a failure or an unmatched database set the
        /// flag.
        /// </summary>
        private async Task DisplayDatabases()
        {
            bool errors = false;
            Processing = true;
            bool foundDatabase = false;
            Message = "Validating Credentials";
            string currentDatabase;
            try
            {
                // Read before the list is cleared so the earlier choice can be matched against the
                // new names.
                currentDatabase = DbInfo.Database;
                Application.Current.Dispatcher.Invoke(DatabaseComboBox.Clear);
                if (!ConnectionInfoValid()) return;

                await Task.Run(() =>
                {
                    // After this the SecureString can no longer be changed; a new one arrives from
                    // the password box on each password change.
                    _password.MakeReadOnly();
                    var dbNames = _databaseEngine.DisplayDatabases(DbInfo.ServerName, DbInfo.UserName, _password, DatabaseType.Ehr);
                    Application.Current.Dispatcher.Invoke((Action<List<string>>) (dbNames =>
                    {
                        DatabaseComboBox.Clear();
                        foreach (var dbName in dbNames)
                        {
                            DatabaseComboBox.Add(dbName);
                            // Reselects the saved database only when server and user are
                            // unchanged. Example: names A and B, saved B, same server and user: A
                            // sets the "select a database" error, then B clears it. With saved A,
                            // A matches and B's branch is skipped because a match was found.
                            if (string.Equals(dbName, currentDatabase, StringComparison.CurrentCultureIgnoreCase) &&
                                string.Equals(_previousServerName, DbInfo.ServerName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(_previousUserName, DbInfo.UserName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                DbInfo.Database = DatabaseComboBox.Last();
                                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DbInfo)));
                                Errors = string.Empty;
                                errors = false;
                                foundDatabase = true;
                            }
                            else
                            {
                                    if (!foundDatabase)
                                    {
                                        Errors = "Please select a database before proceeding";
                                        errors = true;
                                    }
                            }
                        }
                    }), dbNames);
                });

                // Skipped when the method returns early or the listing throws, so the previous
                // values stay as they were.
                _previousServerName = DbInfo.ServerName;
                _previousUserName = DbInfo.UserName;
            }
            catch (Exception e)
            {
                Errors = e.Message;
                errors = true;
            }
            finally
            {
                Processing = false;
                // Keeps the message when an exception occurred or no listed name matched the saved
                // database.
                if(!errors)
                    Errors = string.Empty;
            }
        }

        /// <summary>
        /// Errors from Next stay on the page when it returns false; exceptions put their message in
        /// Errors. On success the page shows processing again while the licensing page loads on a
        /// worker thread.
        /// </summary>
        public async Task NextPage()
        {
            Processing = true;
            var hasSucceeded = false;
            try
            {
                hasSucceeded =  await Next().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Errors = e.Message;
            }
            finally
            {
                Processing = false;
                if (hasSucceeded)
                {
                    Errors = string.Empty;
                    Processing = true;
                    await Task.Run(() =>
                    {
                        // Passes the interface name as the initializer argument of the licensing
                        // page.
                        _navigation.Load<Licensing, string>(nameof(IApiDatabaseViewModel));
                    });
                    Processing = false;
                }
            }
        }

        public void Back()
        {
            _navigation.Back<Environments>();
        }

        public DelegateCommand SelectedItemChangedCommand { get; set; }

        /// <summary>
        /// Declared async void, so callers cannot await it; exceptions inside are caught and shown
        /// in Errors.
        /// </summary>
        public async void Initialize(params string[] data)
        {
            bool errors = false;
            Errors = string.Empty;
            try
            {
                // Any selection change in the database list clears the current error message.
                SelectedItemChangedCommand = new DelegateCommand((_) =>
                {
                    Errors = string.Empty;
                });

                SecurePasswordCommand = new DelegateCommand(async parameter =>
                {
                    // PasswordBox.SecurePassword returns a new copy each time, so the previous one
                    // is disposed before it is replaced, unless a running listing or check uses it
                    // or the settings or the cache still hold it.
                    if (!Processing && _password != DbInfo.Password && _password != _cache.Get<SecureString>(DbInfo))
                        _password?.Dispose();
                    // The password box hands out a fresh SecureString, after which the database
                    // list is fetched again with it.
                    _password = ((PasswordBox) parameter).SecurePassword;
                    await DisplayDatabases();
                });
                
                // Prefers the password saved in settings, then the one cached under the settings
                // object; the box is emptied when neither holds characters.
                LoadPasswordCommand = new DelegateCommand(parameter =>
                {
                    _password = DbInfo.Password ?? _cache.Get<SecureString>(DbInfo);
                    if (_password != null && _password.Length > 0)
                    {
                        PasswordBoxHelper.SetSecurePassword((PasswordBox)parameter, _password);
                    }
                    else
                    {
                        ((PasswordBox)parameter).Clear();
                    }
                });

                var instanceName = _cache.InstanceName;
                DbInfo = _settings.GetOrCreateSetting<IApiDatabase>(instanceName);
                // Settings with no server, user or password are treated as new, and password
                // remembering is switched on by default.
                if(string.IsNullOrWhiteSpace(DbInfo.ServerName) && 
                    string.IsNullOrWhiteSpace(DbInfo.UserName) &&
                    DbInfo.Password == null)
                    DbInfo.RememberPassword = true;
                
                // Settings are stored under an instance name only when one is cached; otherwise
                // they stay unsaved until Next stores them.
                if (!string.IsNullOrWhiteSpace(instanceName))
                {
                    _settings.StoreSettingInstance(DbInfo, instanceName);
                }

                _password = DbInfo.Password ?? _cache.Get<SecureString>(DbInfo);
                _previousServerName = DbInfo.ServerName;
                _previousUserName = DbInfo.UserName;
                // Records the starting server and database in the cache before any change on this
                // page.
                _cache.Set("PreviousServerName", DbInfo.ServerName);
                _cache.Set("PreviousDatabaseName", DbInfo.Database);
                await DisplayDatabases();
            }
            catch (Exception e)
            {
                Errors = e.Message;
                errors = true;
            }
            finally
            {
                if(!errors)
                    Errors = string.Empty;
            }
        }

        /// <summary>
        /// Checks run in order: credentials, environment type, database, local install state,
        /// connection, EHR database, version and duplicate instance. Some failures return false
        /// with a message, connection and blank-version failures return false without one, and
        /// invalid database or version problems throw, so NextPage shows the message.
        /// </summary>
        private async Task<bool> Next()
        {
            Message = "Loading";

            if (!ConnectionInfoValid())
            {
                Errors = "Please ensure server name, user name, and database are filled out before proceeding.";
                return false;

            }
            if (!DbInfo.ProdInstance && !DbInfo.NonProductionInstance)
            {
                Errors = "Please select a environment type before proceeding.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(DbInfo.Database))
            {
                Errors = "Please select a database before proceeding.";
                return false;
            }
            var servername = DbInfo.ServerName;
            var username = DbInfo.UserName;
            var database = DbInfo.Database;
            var latestEnvironmentType = DbInfo.ProdInstance ? "Production" : "Non Production";

            // The licensed server name comes from the database engine and is escaped before being
            // used for the install check and the instance name.
            var licensedServerName = _databaseEngine.DetermineServerName(servername, database, username, _password);
            var escapedLicensedServerName = ServerNameHelper.GetLicensedServerNameEscaped(licensedServerName);
            var isServiceInstalled = _serviceInformationEngine.CheckIfServicesAreInstalledLocally(escapedLicensedServerName, database, _password, _galraNoServices);
            
            _logger.Debug("Load Instance" + _cache.InstanceName);
            _logger.Debug($"Are Services Installed: {isServiceInstalled}");
            // Rejects a database with no locally installed services while an existing instance is
            // being edited rather than a new environment added.
            if (!isServiceInstalled && _cache.InstanceName != null && !_newEnvironment.AddNewEnvironment)
            {
                Errors =
                    "It seems like you want to install a new environment. Please return back to the installed environments screen and click add new environment";

                return false;
            }

            if (!_databaseEngine.CheckConnection(servername, username, _password))
            {
                return false;
            }

            if (!_databaseEngine.CheckForValidEhrDatabase(servername, database, username, _password))
            {
                throw new Exception("The selected database does not appear to be a valid EHR database.  Please select another database and try again.");
            }

            var version = _databaseEngine.GetDatabaseVersion(servername, database, username, _password);

            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            DbInfo.DatabaseVersion = version;
            System.Version parsedVersion;

            // Version.TryParse needs at least a major and minor part, so a value like "5" fails
            // and throws here.
            if (!System.Version.TryParse(version, out parsedVersion))
            {
                throw new Exception($"Could not parse version obtained from the database. Version obtained:{version}");
            }

            // A missing or non-boolean setting parses as false, so the minimum version is
            // enforced.
            bool.TryParse(ConfigurationManager.AppSettings["AllowNon59Databases"], out var allowOlderDatabases);

            // Comparison is numeric per part: "5.8.2" is rejected, while "5.10" passes because
            // minor 10 is greater than 9.
            if (!allowOlderDatabases && parsedVersion < new System.Version("5.9"))
            {
                throw new Exception($"We require that the EHR database be on at least version 5.9, we've detected that this database is on version {parsedVersion}.  Please select another database and try again.");
            }

            // The instance name is the escaped server name and database joined by a dot and
            // lower-cased; an escaped name SQL01 with database Ehr gives "sql01.ehr".
            var selectedInstanceName = (escapedLicensedServerName + "." + database).ToLower();

            // Rejects services already installed for this database unless they belong to the
            // instance being edited.
            if ((isServiceInstalled && (_cache.InstanceName == null || (isServiceInstalled && _cache.InstanceName != selectedInstanceName))))
            {
                Errors =
                    "A service of this instance is already installed. Please return back to the installed environments screen to configure it.";
                return false;
            }

            // Start and end values are kept in the cache for later pages to compare.
            _cache.Set("LatestServerName", DbInfo.ServerName);
            _cache.Set("LatestDatabaseName", DbInfo.Database);
            _cache.Set("PreviousEnvironmentType", _previousEnvironmentType);
            _cache.Set("LatestEnvironmentType", latestEnvironmentType);
            DbInfo.LicensedServerName = licensedServerName;
            DbInfo.LicensedServerNameEscaped = escapedLicensedServerName;
            // The password is saved in the settings only when remembering is on; otherwise it
            // lives only in the cache.
            DbInfo.Password = DbInfo.RememberPassword ? _password : null;

            var instance = (DbInfo.LicensedServerNameEscaped + "." + database).ToLower();
            _cache.InstanceName = instance;

            var storedDbInfo = _settings.StoreSettingInstance(DbInfo, instance);
            // Cached under both the working and the stored settings objects, so a lookup by either
            // one finds the password.
            _cache.Set(DbInfo, _password);
            _cache.Set(storedDbInfo, _password);
            
            // The environment returned here must match one entry of the environment list ignoring
            // case; First throws when none does.
            var environment = _mainWindowViewModel.SetUpEnvironment();

            var connectionString = _databaseConnectionStringEngine.CreateDatabaseConnectionString("GalraNo API Suite Manager");
            //write users's input to app.config
            var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var connectionStringSection = (ConnectionStringsSection)configFile.GetSection("connectionStrings");

            var currentEnvironment = _environments.First(e => e.Environment.Equals(environment, StringComparison.OrdinalIgnoreCase));
            
            ((AppSettingsSection)configFile.GetSection("appSettings")).Settings["Environment"].Value = currentEnvironment.Environment;
            connectionStringSection.ConnectionStrings["Main"].ConnectionString = connectionString;
            configFile.Save();
            
            ConfigurationManager.RefreshSection("connectionStrings");
            ConfigurationManager.RefreshSection("appSettings");
            
            // For a new environment the only further step is confirming a forced install over a
            // remote one; answering anything but Yes stops navigation.
            if (_newEnvironment.AddNewEnvironment)
            {
                if (CheckIfServicesAreInstalledRemotely(servername, database, username, _password))
                {
                    var result =
                        InstallerMessageBox.ShowMessage(
                            "There is a full remote API suite installation found! In order for you to be able to install on this server, you have to force Install it (which will make other remote API client invalid). Would you like to continue?",
                            "Already installed", System.Windows.Forms.MessageBoxButtons.YesNo);
                    if (result != System.Windows.Forms.DialogResult.Yes)
                        return false;
                }
            }
            else
            {
                // For an existing environment the new connection string is first written into each
                // installed service's config file.
                await UpdateConnectionStringInConfigurationFile();
                var adminServiceUrl = currentEnvironment.AdminServiceUrl;

                // Skips the activation call when the environment type is unchanged or the key or
                // site id was never read.
                if (_previousEnvironmentType == latestEnvironmentType || _authKey == null || _siteId == null)
                    return true;
                
                // The site id must be a GUID string, otherwise the Guid constructor throws and
                // NextPage shows the message.
                await _siteActivationManager.UpdateEnvironmentType(adminServiceUrl, _authKey, "SuiteManager", new Guid(_siteId), latestEnvironmentType);
            }

            return true;
        }
        
        /// <summary>
        /// Reads the install metadata JSON and looks at
        /// InstallConfiguration.Nexus.ApiInstances[0].InstalledNodes. Two or more nodes, or one
        /// node with a non-empty value, count as a remote install; no metadata, no nodes or a
        /// single empty node give false.
        /// </summary>
        private bool CheckIfServicesAreInstalledRemotely(string servername, string database, string username, SecureString password)
        {
            var installMetaData = _databaseEngine.GetInstallConfiguration(servername, database, username, password);
            if (installMetaData == null)
            {
                return false;
            }
            dynamic result = JsonConvert.DeserializeObject(installMetaData);
            var installedNodes = result["InstallConfiguration"]["Nexus"]["ApiInstances"][0]["InstalledNodes"];
            var count = installedNodes.Count;
            if (count > 1)
                return true;
            if (count == 1)
            {
                var fullname =  installedNodes[0].Value;
                if (!string.IsNullOrEmpty(fullname))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only non-legacy services with service information are updated. Each service gets a newly
        /// built connection string, and a failure on one is logged without stopping the others.
        /// </summary>
        private async Task UpdateConnectionStringInConfigurationFile()
        {
            foreach (var galraNoService in _galraNoServices.Where(x=>x.IsLegacyService == false))
            {
                var serviceInfo = _serviceInformationEngine.GetServiceInformation(galraNoService.GatewayProductName);
                if (serviceInfo != null)
                {
                    try
                    {
                        var directory = _serviceInformationEngine.GetServiceDirectory(serviceInfo);
                        var fullFilePath = galraNoService.GetConfigurationFilePath(directory);
                        _logger.Debug("Calling IConfigurationFileManager.UpdateConnectionStringConfigurationFile(xmlDocument, Main, connectionString, " + fullFilePath + "))");
                        galraNoService.UpdateConnectionStringConfigurationFile(_databaseConnectionStringEngine.CreateDatabaseConnectionString("GalraNo API Suite Manager"),fullFilePath);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// True only when server and user are non-blank and the password holds at least one
        /// character; a null password gives false. The database is checked separately by callers.
        /// </summary>
        private bool ConnectionInfoValid()
        {
            return !string.IsNullOrWhiteSpace(DbInfo.ServerName) &&
                   !string.IsNullOrWhiteSpace(DbInfo.UserName) &&
                   _password?.Length > 0;
        }
    }
}
