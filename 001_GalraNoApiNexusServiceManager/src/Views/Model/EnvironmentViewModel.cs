/*
 * Finds the installed GalraNo instances by filtering the machine's services on a display-name
 * pattern and grouping them by the instance token in that name. It builds one row per instance
 * with a health mark, a version and a site ID read through the instance's configuration.
 * Initialize runs LoadInstalledEnvironments. When no instance is found, the same method switches
 * to the empty state and fills the drive picker, whose changes reach SetInstallationDirectory
 * through InstallationDriveChangedCommand. Choosing a row calls LoadInstance and adding one calls
 * AddNewEnvironment; both set the shared cache and the new-environment flag before navigating to
 * the ApiDatabase page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Lists the GalraNo environments installed on this server, one row per instance with status,
    /// version and site ID. When none are found it shows the first-install message and the
    /// installation drive picker.
    /// </summary>
    public class EnvironmentViewModel : IEnvironmentViewModel, INotifyPropertyChanged, IViewModelInitializer<string>
    {
        /// <summary>
        /// InstanceName in this cache is set before each navigation to ApiDatabase: the lowercased
        /// instance name when opening an existing instance, or null when adding a new one.
        /// </summary>
        private readonly IVolatileCache _cache;
        private readonly IServiceInformationEngine _engine;
        private readonly ILogger _logger;
        /// <summary>
        /// Its AddNewEnvironment flag is set to true by AddNewEnvironment and to false by
        /// LoadInstance, always before navigating.
        /// </summary>
        private readonly INewEnvironment _newEnvironment;
        private readonly IInstanceFreeEngine _instanceFreeEngine;
        private readonly ISettingsFactory _settingsFactory;
        private readonly INavigationProvider _navigation;
        private readonly IInstallInfoProvider _installHelper;
        private IEnvironmentSettings _environmentInfo;
        private ObservableCollection<EnvironmentInfo> _installed;
        private string _instanceName;
        private string _noInstalledEnvironments;
        private Visibility _noInstalledEnvironmentsVisibility;
        private bool _processing;
        private Brush _statusColor;
        private Visibility _visibility;
        private readonly IMainWindowViewModel _mainWindowViewModel;
        private readonly IServiceInformationEngine _serviceInformationEngine;
        private string _siteId;
        private SnackbarMessageQueue _snackbarMessageQueue;
        /// <summary>
        /// The count of non-legacy entries is the number of services a complete instance must have.
        /// The entries are also tried in order when reading an instance's site ID.
        /// </summary>
        private readonly IEnumerable<IGalraNoService> _galraNoServices;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IInstallInfoProvider _installInfoProvider;
        private List<string> _availableDrives;
        private string _installationDrive;
        private Visibility _installationDriveVisibility;

        public EnvironmentViewModel(IInstallInfoProvider installHelper, INewEnvironment newEnvironment,
            ISettingsFactory settingsFactory, INavigationProvider navigation, IServiceInformationEngine engine,
            IVolatileCache cache, ILogger logger, IMainWindowViewModel mainWindowViewModel, IServiceInformationEngine serviceInformationEngine,
            IInstanceFreeEngine instanceFreeEngine, IEnumerable<IGalraNoService> galraNoServices,
            IInstallInfoProvider installInfoProvider, IFileSystemProvider fileSystemProvider)
        {
            _newEnvironment = newEnvironment;
            _settingsFactory = settingsFactory;
            _navigation = navigation;
            _engine = engine;
            _cache = cache;
            _logger = logger;
            _mainWindowViewModel = mainWindowViewModel;
            _serviceInformationEngine = serviceInformationEngine;
            _instanceFreeEngine = instanceFreeEngine;
            _galraNoServices = galraNoServices;
            _installHelper = installHelper;
            // Messages queued here are shown for one second each.
            _snackbarMessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1000));
            _fileSystemProvider = fileSystemProvider;
            _installInfoProvider = installInfoProvider;
            // Runs when the drive picker's selection changes and passes the current
            // InstallationDrive on to the install info provider.
            InstallationDriveChangedCommand = new DelegateCommand(a => SetInstallationDirectory());
        }

        public SnackbarMessageQueue SnackbarMessageQueue
        {
            get => _snackbarMessageQueue;
            set
            {
                _snackbarMessageQueue = value;

                if (PropertyChanged != null)
                {
                    var args = new PropertyChangedEventArgs("SnackbarMessageQueue");
                    PropertyChanged(this, args);
                }
            }
        }

        public Brush StatusColor
        {
            get => _statusColor;
            set
            {
                _statusColor = value;

                if (PropertyChanged != null)
                {
                    var args = new PropertyChangedEventArgs("StatusColor");
                    PropertyChanged(this, args);
                }
            }
        }


        #region Add New Environment Step 1
        public IEnvironmentSettings EnvironmentInfo
        {
            get => _environmentInfo;
            set
            {
                _environmentInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnvironmentInfo)));
            }
        }

        /// <summary>
        /// Goes through the property, so a queue assigned later through the setter is the one that
        /// receives the message.
        /// </summary>
        public void EnqueueSnackBarMessage(string message)
        {
            SnackbarMessageQueue.Enqueue(message);
        }

        #endregion

        #region Common Step 1

        public void Back()
        {
            _navigation.Back<Prerequisites>();
        }

        /// <summary>
        /// Built on every read from the application name the install provider returns.
        /// </summary>
        public string Title
        {
            get => "Welcome to the " + _installHelper.ApplicationName();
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

        public string InstanceName
        {
            get => _instanceName;
            set
            {
                _instanceName = value;
                if (PropertyChanged != null)
                {
                    var args = new PropertyChangedEventArgs("InstanceName");
                    PropertyChanged(this, args);
                }
            }
        }

        public string SiteId
        {
            get => _siteId;
            set
            {
                _siteId = value;

                if (PropertyChanged != null)
                {
                    var args = new PropertyChangedEventArgs("SiteId");
                    PropertyChanged(this, args);
                }
            }
        }

        public ObservableCollection<EnvironmentInfo> Installed
        {
            get => _installed;
            set
            {
                _installed = value;
                if (PropertyChanged != null)
                {
                    var args = new PropertyChangedEventArgs("Installed");
                    PropertyChanged(this, args);
                }
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Visibility)));
            }
        }

        public Visibility NoInstalledEnvironmentsVisibility
        {
            get => _noInstalledEnvironmentsVisibility;
            set
            {
                _noInstalledEnvironmentsVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NoInstalledEnvironmentsVisibility)));
            }
        }

        public string NoInstalledEnvironments
        {
            get => _noInstalledEnvironments;
            set
            {
                _noInstalledEnvironments = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NoInstalledEnvironments)));
            }
        }

        public List<string> AvailableDrives
        {
            get => _availableDrives;
            set
            {
                _availableDrives = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableDrives)));
            }
        }

        public string InstallationDrive
        {
            get => _installationDrive;
            set
            {
                _installationDrive = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstallationDrive)));
            }
        }

        public Visibility InstallationDriveVisibility
        {
            get => _installationDriveVisibility;
            set
            {
                _installationDriveVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstallationDriveVisibility)));
            }
        }

        public DelegateCommand InstallationDriveChangedCommand { get; set; }

        /// <summary>
        /// Starts the add flow: when ApiDatabase loads, the cache holds no instance name and the
        /// new-environment flag is true.
        /// </summary>
        public void AddNewEnvironment()
        {
            _cache.InstanceName = null;
            _newEnvironment.AddNewEnvironment = true;
            _navigation.Load<ApiDatabase>();
        }

        /// <summary>
        /// The name is lowercased before caching, so settings are read and written under the
        /// lowercase key; "Prod" is stored and looked up as "prod".
        /// </summary>
        public void LoadInstance(string instanceName)
        {
            _logger.Debug("Load Instance" + instanceName);
            _newEnvironment.AddNewEnvironment = false;
            _cache.InstanceName = instanceName.ToLower();

            var currentEnvironment = _settingsFactory.GetOrCreateSetting<IEnvironmentSettings>(_cache.InstanceName).CurrentEnvironment;
            // An unset environment, or "production" in any letter case, turns the picker off and
            // selects "Production". Any other value, such as "Staging", turns the picker on and
            // selects that exact value.
            if (string.IsNullOrWhiteSpace(currentEnvironment) || currentEnvironment.ToLower() == "production")
            {
                SaveEnvironmentPicker(false);
                _mainWindowViewModel.SelectedEnvironment = "Production";
            }
            else
            {
                SaveEnvironmentPicker(true);
                _mainWindowViewModel.SelectedEnvironment = currentEnvironment;
            }

            _navigation.Load<ApiDatabase>();
        }

        /// <summary>
        /// Saves the flag to the executable's appSettings as the text "true" or "false", then
        /// refreshes that section so later reads through ConfigurationManager see the new value.
        /// The "EnvironmentPicker" key must already exist in the config file. The same flag shows
        /// or collapses the professional-mode controls in the main window.
        /// </summary>
        private void SaveEnvironmentPicker(bool enabled)
        {
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            config.AppSettings.Settings["EnvironmentPicker"].Value = enabled ? "true" : "false";
            config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
           
            _mainWindowViewModel.ProfessionalModeVisibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Add Existing Environments Step 2

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ignores data: every initialization rebuilds the list from the current services.
        /// </summary>
        public void Initialize(params string[] data)
        {
            LoadInstalledEnvironments();
        }

        public void LoadInstalledEnvironments()
        {
            // A fresh collection replaces the old one first, so rows from an earlier load are gone
            // even if the scan below fails.
            Installed = new ObservableCollection<EnvironmentInfo>();
            // Processing stays true for the whole scan. The finally block resets it on every exit
            // path, including the early return and exceptions.
            Processing = true;
            try
            {
                var servicesInfo = _engine.LoadServices().Where(x => Regex.IsMatch(x.DisplayName,@"GalraNo( ?)(\[)([^\s]+)( ?)((([^\.]+)(.?)Api(.?)([^\s]+)))( ?)(\d*.\d*.\d*.\d*)(\])")).ToList();
                // Display names containing "GalraNo.Api.Core.EdgeNext" are dropped even when they
                // match the pattern. They then neither count toward an instance nor supply its
                // version or site ID.
                servicesInfo.RemoveAll(x=>x.DisplayName.Contains("GalraNo.Api.Core.EdgeNext"));

                foreach (var service in servicesInfo)
                {
                    // Adds the space after "GalraNo" so Split(' ')[1] is always "[instance" and
                    // Remove(0,1) leaves the instance name. For example, "GalraNo[prod ..."
                    // becomes "GalraNo [prod ...", which gives "prod".
                    service.DisplayName=service.DisplayName.Replace("GalraNo[","GalraNo [");
                }

                // Each instance name is the token after the first space with its leading "["
                // removed, merged without regard to case. Distinct keeps the first spelling seen,
                // so "Prod" and "prod" become one row named after whichever service came first.
                var installedInstances = servicesInfo.Select(x => x.DisplayName.Split(' ')[1].Remove(0,1)).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

                if (installedInstances.Any())
                {
                    Visibility = Visibility.Visible;
                    NoInstalledEnvironmentsVisibility = Visibility.Collapsed;
                    InstallationDriveVisibility = Visibility.Collapsed;

                    foreach (var instance in installedInstances)
                    {
                        var version = string.Empty;
                        // This stays true only when the instance is healthy, and true is shown as
                        // the green check. Any missing or stopped service sets it to false.
                        bool healthy = true;
                        // Uses the same token extraction with a case-insensitive exact comparison,
                        // so "prod" does not pick up the services of "prod2".
                        var services = servicesInfo.Where(x => string.Compare(x.DisplayName.Split(' ')[1].Remove(0, 1), instance, StringComparison.CurrentCultureIgnoreCase) == 0).ToList();

                        // An instance counts as complete only when it has exactly as many services
                        // as there are non-legacy IGalraNoService entries. Any other count marks
                        // it with X.
                        if (services.Count() == _galraNoServices.Where(x=>x.IsLegacyService==false).ToList().Count)
                        {
                            foreach (var service in services)
                            {
                                // Status is compared as text with the enum name "Running", so any
                                // other state, such as "StartPending", also marks the instance
                                // unhealthy.
                                if (service.Status != ServiceControllerStatus.Running.ToString())
                                {
                                    healthy = false;
                                }
                                if (service.DisplayName.ToLower().Contains("galrano.api.edge"))
                                {
                                    var index = service.DisplayName.LastIndexOf(' ');
                                    version = service.DisplayName.Substring(index + 1).TrimEnd(']');
                                }
                            }
                        }
                        else
                        {
                            healthy = false;
                        }

                        var siteId = string.Empty;

                        // The site ID comes from the first service in _galraNoServices that
                        // matches one of this instance's services. It stays empty when none match.
                        // The loop stops after the first attempt, whether it succeeds or fails.
                        foreach (var service in _galraNoServices)
                        {
                            // A service kind matches when its GatewayProductName appears in one of
                            // this instance's display names. Kinds with no match are skipped
                            // without ending the loop.
                            var serviceInfo = services.FirstOrDefault(x => x.DisplayName.Contains(service.GatewayProductName));

                            if (serviceInfo == null)
                                continue;

                            try
                            {
                                // Follows a chain: the service's install directory, the
                                // configuration file path under it, the connection string in that
                                // file, then GetSiteId on that connection string. A failure at any
                                // step is logged and shown as "Could not determine".
                                var path = _serviceInformationEngine.GetServiceDirectory(serviceInfo);
                                var configurationFilePath = service.GetConfigurationFilePath(path);
                                var connectionString = service.GetConnectionString(configurationFilePath);
                                siteId = _instanceFreeEngine.GetSiteId(connectionString);

                                break;
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Could not determine SiteId");
                                _logger.Error(ex);
                                siteId = "Could not determine";
                                break;
                            }
                        }

                        // The version is taken again from the edge service's Name rather than its
                        // DisplayName, replacing the value found above. "N/A" is used when no
                        // service Name contains "galrano.api.edge" for this instance.
                        if (!servicesInfo.Any(x => x.DisplayName.ToLower().Contains(instance.ToLower()) &&
                                                   x.Name.ToLower().Contains("galrano.api.edge")))
                        {
                            version = "N/A";
                        }
                        else
                        {

                            // This lookup matches the instance exactly, unlike the substring check
                            // above. It finds the edge service by DisplayName but cuts the version
                            // from its Name; if nothing is found, the version from the first pass
                            // is kept.
                            var info = servicesInfo.FirstOrDefault(x => (string.Compare(x.DisplayName.Split(' ')[1].Remove(0, 1), instance, StringComparison.CurrentCultureIgnoreCase) == 0) && (x.DisplayName.ToLower().Contains("galrano.api.edge")));

                            if (info != null)
                            {
                                var index = info.Name.LastIndexOf(' ');
                                version = info.Name.Substring(index + 1).TrimEnd(']');
                            }
                        }
                       
                        // Both branches add the row through the application dispatcher, so the
                        // bound collection is changed on the UI thread; only the mark and its
                        // color differ.
                        if (healthy)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                Installed.Add(new EnvironmentInfo
                                {
                                    Name = instance,
                                    Version = version,
                                    Status = "√",
                                    StatusColor = Brushes.DarkGreen,
                                    SiteId = siteId
                                });
                            });
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                Installed.Add(new EnvironmentInfo
                                {
                                    Name = instance,
                                    Version = version,
                                    Status = "X",
                                    StatusColor = Brushes.DarkRed,
                                    SiteId = siteId
                                });
                            });
                        }

                    }

                    // Returning here skips the empty-state setup; the finally block still clears
                    // Processing.
                    return;
                }

                // Empty state: hides the list, shows the first-install text and loads the drive
                // list and the current installation drive.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Visibility = Visibility.Collapsed;
                    NoInstalledEnvironmentsVisibility = Visibility.Visible;
                    NoInstalledEnvironments =
                        $"It looks like this is your first time installing API on this server.{Environment.NewLine}Please select Add a New Environment.{Environment.NewLine}Once you have completed installation you will see it here.";
                    AvailableDrives = _fileSystemProvider.GetDrives();
                    InstallationDrive = _installInfoProvider.GetInstallationDrive();
                    // Visibility is set to Collapsed just above, so only the drive count decides
                    // here. With drives C and D the picker is Visible; with one drive it is Hidden
                    // and still takes up its layout space.
                    InstallationDriveVisibility = AvailableDrives.Count > 1 && Visibility == Visibility.Collapsed
                        ? Visibility.Visible
                        : Visibility.Hidden;

                });

            }
            catch (Exception ex)
            {
                // Errors during the scan are logged and not rethrown, so the list keeps the rows
                // added before the failure.
                _logger.Error(ex);
            }
            finally
            {
                Processing = false;
            }
        }

        public void SetInstallationDirectory()
        {
            _installInfoProvider.SetInstallationDirectory(InstallationDrive);
        }

        #endregion

        #region NotifyPropertyChanged

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
