/*
 * Backs the status page for the parent API node: it builds one ApiServiceStatus row per non-legacy
 * parent service, starts installation on a background task when any row is not installed, and
 * shows the database settings and the Gcn read through the database engine. Installation progress
 * arrives through OnProgressChanged, which updates the matching row and re-reads that service once
 * it reports 100. After an installation started here completes, SetClientEmail sends the verified
 * email address for the site, provided the database yields an auth key and a site id that parses
 * as a Guid. Uninstall asks for confirmation, runs the uninstall provider and then navigates
 * either back to the Environments page or to an error list. Enabled is cleared while the long
 * steps run and restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using GalraNo.Api.Nexus.Common.Errors;
using GalraNo.Api.Nexus.Common.Exceptions;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Installer.SecurityHelper;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.InstallationProviders;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Properties;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Initialize should run before OnProgressChanged, because OnProgressChanged searches
    /// ApiServiceStatuses, which Initialize fills.
    /// </summary>
    public class ApiParentNodeStatusViewModel: IApiParentNodeStatusViewModel, INotifyPropertyChanged, IViewModelInitializer<string>, IDisposable
    {
        private readonly IDatabaseEngine _databaseEngine;
        private readonly IInstallProvider _installProvider;
        /// <summary>
        /// Service definitions the page covers. Legacy entries get no row, and GetServiceStatus
        /// looks up the product names, log folder name and port number here by ServiceType.
        /// </summary>
        private readonly List<Nexus.Common.Installation.Services.IGalraNoService> _parentServices;
        private readonly ILogger _logger;
        private readonly INavigationProvider _navigationProvider;
        private readonly IServiceInformationEngine _serviceInformationEngine;
        /// <summary>
        /// Progress reporter handed to the uninstall provider in UninstallServices.
        /// </summary>
        private readonly IProgress<ProgressReporting> _uninstallProgress;
        private readonly IUninstallProvider _uninstallProvider;
        /// <summary>
        /// Rows shown as cards. Initialize replaces the whole collection through the
        /// ApiServiceStatuses setter rather than editing items, so the view gets a single change
        /// notification.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ApiServiceStatus> _apiServiceStatuses;
        private readonly IVolatileCache _cache;
        
        /// <summary>
        /// Each background brush, icon brush and text field backs one status card in the view.
        /// Their setters only store the value and raise PropertyChanged.
        /// </summary>
        private System.Windows.Media.Brush _databaseConnectionBackgroundColor;
        private System.Windows.Media.Brush _databaseConnectionIconBackgroundColor;
        private string _databaseConnectionText;
        private bool _enabled;
        /// <summary>
        /// Starts collapsed. Initialize shows it only when every row is already installed, and
        /// UninstallServices collapses it again before uninstalling.
        /// </summary>
        private Visibility _isInstalledVisibility = Visibility.Collapsed;
        private System.Windows.Media.Brush _licenseBackgroundColor;
        private System.Windows.Media.Brush _licenseIconBackgroundColor;
        private System.Windows.Media.Brush _connectionHealthBackgroundColor;
        private System.Windows.Media.Brush _connectionHealthIconBackgroundColor;
        private string _licenseText;
        private string _relayConnectionStatusText;
        private string _selfUpdateText;
        private readonly ISettingsFactory _settingsFactory;
        private readonly ISiteActivationManager _siteActivationManager;
        private System.Windows.Media.Brush _updateBackgroundColor;
        private System.Windows.Media.Brush _updateIconBackgroundColor;
        private string _serverName;
        private string _databaseName;
        private string _databaseVersion;
        private string _gcn;
        /// <summary>
        /// True while Initialize is loading, together with Message. It is cleared before the
        /// installation is awaited, so the cards can show while the install is still running.
        /// </summary>
        private bool _cardProcessing;
        private string _message;
        private readonly IInstallInfoProvider _installHelper;

        /// <summary>
        /// Only stores its dependencies and writes one info log entry. No service lookup happens
        /// until Initialize is called.
        /// </summary>
        public ApiParentNodeStatusViewModel(IInstallInfoProvider installHelper,
            IProgress<ProgressReporting> uninstallProgress,
            List<Nexus.Common.Installation.Services.IGalraNoService> parentServices,
            INavigationProvider navigationProvider, IUninstallProvider uninstallProvider,
            IDatabaseEngine databaseEngine, ILogger logger, IInstallProvider installProvider,
            IServiceInformationEngine serviceInformationEngine,
            ISettingsFactory settingsFactory, IVolatileCache cache,
            ISiteActivationManager siteActivationManager)
        {
            _parentServices = parentServices;
            _navigationProvider = navigationProvider;
            _uninstallProvider = uninstallProvider;
            _databaseEngine = databaseEngine;
            _installProvider = installProvider;
            _serviceInformationEngine = serviceInformationEngine;
            _settingsFactory = settingsFactory;
            _siteActivationManager = siteActivationManager;
            _cache = cache;
            _logger = logger;
            _logger.Info("Beginning Installation");
            _uninstallProgress = uninstallProgress;
            _installHelper = installHelper;
        }

        /// <summary>
        /// Like every property here, the setter raises PropertyChanged even when the new value
        /// equals the old one, so bindings refresh on every assignment.
        /// </summary>
        public System.Windows.Media.Brush SelfUpdateBackgroundColor
        {
            get => _updateBackgroundColor;
            set
            {
                _updateBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Media.Brush LicenseBackgroundColor
        {
            get => _licenseBackgroundColor;
            set
            {
                _licenseBackgroundColor = value;
                OnPropertyChanged();
            }
        }
        
        public System.Windows.Media.Brush LicenseIconBackgroundColor
        {
            get => _licenseIconBackgroundColor;
            set
            {
                _licenseIconBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Media.Brush ConnectionHealthBackgroundColor
        {
            get => _connectionHealthBackgroundColor;
            set
            {
                _connectionHealthBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Media.Brush ConnectionHealthIconBackgroundColor
        {
            get => _connectionHealthIconBackgroundColor;
            set
            {
                _connectionHealthIconBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Media.Brush DatabaseConnectionBackgroundColor
        {
            get => _databaseConnectionBackgroundColor;
            set
            {
                _databaseConnectionBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Media.Brush DatabaseConnectionIconBackgroundColor
        {
            get => _databaseConnectionIconBackgroundColor;
            set
            {
                _databaseConnectionIconBackgroundColor = value;
                OnPropertyChanged();
            }
        }
        
        public System.Windows.Media.Brush SelfUpdateIconBackgroundColor
        {
            get => _updateIconBackgroundColor;
            set
            {
                _updateIconBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public string SelfUpdateText
        {
            get => _selfUpdateText;
            set
            {
                _selfUpdateText = value;
                OnPropertyChanged();
            }
        }

        public string LicenseText
        {
            get => _licenseText;
            set
            {
                _licenseText = value;
                OnPropertyChanged();
            }
        }
        
        public string RelayConnectionStatusText
        {
            get => _relayConnectionStatusText;
            set
            {
                _relayConnectionStatusText = value;
                OnPropertyChanged();
            }
        }

        public string DatabaseConnectionText
        {
            get => _databaseConnectionText;
            set
            {
                _databaseConnectionText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting a new collection notifies the view once. Later per-row changes are announced by
        /// each ApiServiceStatus itself.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ApiServiceStatus>
            ApiServiceStatuses
        {
            get => _apiServiceStatuses;
            set
            {
                _apiServiceStatuses = value;
                OnPropertyChanged();
            }
        }

        public Visibility IsInstalledVisibility
        {
            get => _isInstalledVisibility;
            set
            {
                _isInstalledVisibility = value;
                OnPropertyChanged();
            }
        }
         
        /// <summary>
        /// Resolves the installer's Logs folder through the install info provider and opens it with
        /// the shell. UseShellExecute is what lets a folder path open in the default file browser.
        /// A missing folder is only logged at debug level, and the user sees no message.
        /// </summary>
        public void BrowseLogs()
        {
            var logPath = _installHelper.GetFullPath("Logs");
            if (Directory.Exists(logPath))
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo() { UseShellExecute = true, FileName = logPath };
                System.Diagnostics.Process.Start(startInfo);
            }
            else
			{
                _logger.Debug("Installer log path (" + logPath + ") does not exist.");
			}
            
             
        }
         
        /// <summary>
        /// Disables the page for the whole operation. The finally block re-enables it on every
        /// path, including when the user declines the prompt and the early return leaves the try
        /// block.
        /// </summary>
        public async System.Threading.Tasks.Task UninstallServices()
        {
            Enabled = false;
            try
            {
                if (InstallerMessageBox.ShowMessage("Are you sure you want to uninstall services?","Confirm Uninstall", MessageBoxButtons.YesNo, false) != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }

                // The installed controls are hidden before the await so they cannot be used while
                // the uninstall runs.
                IsInstalledVisibility = Visibility.Collapsed;
                await _uninstallProvider.BeginUninstallation(_uninstallProgress);
                // Navigation is wrapped in the application dispatcher so it runs on the UI thread,
                // whichever thread the await resumed on.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { _navigationProvider.Back<Environments>(); });
            }
            catch (Exception exception)
            {
                // An InstallerException already carries its own error list, and that list is
                // passed on as it is. Any other exception is wrapped in a single InstallerError
                // that keeps its message and the exception itself.
                var errors = exception is InstallerException installerException
                    ? installerException.Errors
                    : new List<InstallerError>
                        {
                            new InstallerError
                            {
                                Message = "Error occurred while uninstalling services",
                                Details = exception.Message,
                                Exception = exception
                            }
                        };

                // The error page gets Environments as its back target, the same page a successful
                // uninstall returns to.
                _navigationProvider.Load<ErrorList, InstallerErrorDetails>(
                    new InstallerErrorDetails{Errors = errors, BackPageType = typeof(Environments)});
            }
            finally
            {
                Enabled = true;
            }
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Navigates back to the Licensing page, passing this view model's interface name and
        /// "skip" as parameters, and then loads the DSNConnectionString page.
        /// </summary>
        public void Back()
        {
            _navigationProvider.Back<Licensing, string>(nameof(IApiParentNodeStatusViewModel), "skip");
            _navigationProvider.Load<DSNConnectionString>();
        }

        public string ServerName
        {
            get => _serverName;
            set
            {
                _serverName = value;
                OnPropertyChanged();
            }
        }

        public string DatabaseName
        {
            get => _databaseName;
            set
            {
                _databaseName = value;
                OnPropertyChanged();
            }
        }

        public bool CardProcessing
        {
            get => _cardProcessing;
            set
            {
                _cardProcessing = value;
                OnPropertyChanged();
            }
        }

        public string DatabaseVersion
        {
            get => _databaseVersion;
            set
            {
                _databaseVersion = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        public string Gcn
        {
            get => _gcn;
            set
            {
                _gcn = value;
                OnPropertyChanged();
            }
        }

         
        /// <summary>
        /// Runs in a fixed order: build the rows, start installation if needed, load the database
        /// settings and the Gcn, then await the installation and send the client email. Because the
        /// method is async void, it returns to its caller at the first await. Any exception is
        /// caught and logged here instead of reaching the caller.
        /// </summary>
        public async void Initialize(params string[] data)
        {
            CardProcessing = true;
            Message = "Loading cards";
            Enabled = false;
            try
            {
                var services = new System.Collections.ObjectModel.ObservableCollection<ApiServiceStatus>();
                // Legacy services get no row. Every other service gets one, in _parentServices
                // order.
                foreach (var parentService in _parentServices.Where(x=>!x.IsLegacyService))
                {
                     
                    services.Add(GetServiceStatus(parentService.ServiceType));
                }

                ApiServiceStatuses = services;
                 
                var installationTask = default(System.Threading.Tasks.Task);
                // Example: if one of three rows has IsInstalled false, installation starts on a
                // thread-pool task and the page stays disabled until it finishes. If all three are
                // installed, the installed controls are shown and the page is enabled at once.
                if (services.Any(a => !a.IsInstalled))
                {
                    installationTask = System.Threading.Tasks.Task.Run(() =>_installProvider.BeginInstallation());
                }
                else
                {
                    IsInstalledVisibility = Visibility.Visible;
                    Enabled = true;
                }

                // Settings are looked up by the cache's instance name. The same object is later
                // passed to SetClientEmail for its database credentials.
                var settings = _settingsFactory.GetOrCreateSetting<IApiDatabase>(_cache.InstanceName);

                ServerName = settings.ServerName;
                DatabaseName = settings.Database;
                DatabaseVersion = settings.DatabaseVersion;

                var gcn = _databaseEngine.GetGcn();
             
                // An int.MinValue result is shown as a text message instead of a number. Any other
                // value, for example 1234, is shown as "1234".
                Gcn = gcn != int.MinValue ? gcn.ToString() : "Could not obtain Gcn";

                CardProcessing = false;

                // The task variable stays null when no installation was started. The email step
                // therefore runs only after an installation started by this call has completed
                // without throwing.
                if (installationTask != default(System.Threading.Tasks.Task))
                {
                    await installationTask;
                    await SetClientEmail(settings);
                }
                 
            }
            catch (Exception ex)
            {
                // Failures from installation, settings, the Gcn lookup or the email step all end
                // up here. The page is still re-enabled by the finally block.
                _logger.Error(ex);
            }
            finally
            {
                Enabled = true;
                CardProcessing = false;
            }
        }

        /// <summary>
        /// Matches a report to a row by ServiceType and ignores reports for types that have no row.
        /// Below 100 it only updates progress, message and the installing flag. At exactly 100 it
        /// re-queries the service and copies version, status, installed state and log folder, then
        /// clears IsInstalling, which hides the progress bar.
        /// </summary>
        public void OnProgressChanged(object sender, ProgressReporting e)
        {
            var status =
                ApiServiceStatuses.FirstOrDefault(s => s.ServiceType == e.ServiceType);
            if (status != null)
            {
                status.IsInstalled = status.IsInstalled;
                status.InstallProgress = e.Progress;
                status.IsInstalling = true;
                status.Status = e.Message;

                // Example: reports of 40 and then 100 for one service first show 40 with the
                // reported message; then the row is refreshed from the installed service and ends
                // with IsInstalling false.
                if (e.Progress == 100)
                {
                    var installedStatus = GetServiceStatus(e.ServiceType);
                    status.Version = installedStatus.Version;
                    status.Status = installedStatus.Status;
                    status.IsInstalled = installedStatus.IsInstalled;
                    status.LogFileLocation = installedStatus.LogFileLocation;
                    status.IsInstalling = false;
                }
            }
        }

        /// <summary>
        /// Builds a fresh row with Status "N/A" and IsInstalled left false. It fills in the rest
        /// only when the service information engine returns a service with a non-blank name.
        /// </summary>
        private ApiServiceStatus GetServiceStatus(Nexus.Common.Enums.ServiceType serviceType)
        {
            // parentService is null when serviceType is not in _parentServices. A null
            // GatewayProductName is then passed to the lookup.
            var parentService = _parentServices.FirstOrDefault(x => x.ServiceType == serviceType);
             
            var serviceStatus = new ApiServiceStatus(_logger){ServiceType = serviceType, ServiceDescription = parentService?.ProductName, Status = "N/A"};
            var service = _serviceInformationEngine.GetServiceInformation(parentService?.GatewayProductName);
            if (!string.IsNullOrWhiteSpace(service?.Name))
            {
                _logger.Debug($"Service - {service.Name} is found.");
                // The service's working directory is the base for the log folder path, the version
                // lookup and the port lookup.
                var workingDirectory = _serviceInformationEngine.GetServiceDirectory(service);
                serviceStatus.IsInstalled = true;
                serviceStatus.LogFileLocation = Path.Combine(workingDirectory, parentService.LogFolderName);
                serviceStatus.Version = _serviceInformationEngine.GetServiceVersion(workingDirectory);
                serviceStatus.Status = service.Status;
                serviceStatus.ServiceName = service.Name;

                var portNumber = parentService.GetPortNumber(workingDirectory);
                serviceStatus.ServiceUri = portNumber==null ? null : $"http://localhost:{portNumber}";
            }

            return serviceStatus;
        }
         
        /// <summary>
        /// Sends the verified email address from the email settings for the site id stored in the
        /// database, using an auth key fetched with the database credentials. A null auth key ends
        /// the method without a log entry. A site id that is blank or not a Guid is logged as an
        /// error, and so is a false result from the activation manager; none of these cases throws.
        /// </summary>
        private async System.Threading.Tasks.Task SetClientEmail(IApiDatabase database)
        {
            var emailSettings = _settingsFactory.GetOrCreateSetting<IEmailVerification>(_cache.InstanceName);
            var siteId = _databaseEngine.GetSiteId();
            var authKey = _databaseEngine.GetAuthKey(database.ServerName, database.Database, database.UserName,database.Password);
            if (authKey != null)
            {
                var isValidId = Guid.TryParse(siteId, out var siteGuid);
                if (!string.IsNullOrWhiteSpace(siteId) && isValidId)
                {
                    // ConfigureAwait(false) lets the continuation run off the UI thread. Only
                    // logging follows, so no bound property is touched on that thread.
                    if (!await _siteActivationManager.SetClientEmail(siteGuid, authKey, "SuiteManager", emailSettings.VerifiedEmail)
                            .ConfigureAwait(false))
                    {
                        _logger.Error("Not able to save client email address.");
                    }
                }
                else
                {
                    _logger.Error("Invalid site id in database.Not able to save client email address.");
                }
            }
        }
        
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened. A second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }
    }
}
