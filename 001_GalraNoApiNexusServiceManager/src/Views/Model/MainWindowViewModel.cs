/*
 * Backs the main window. The constructor reads the EnvironmentPicker and Environment app settings
 * to decide whether the environment picker shows and which environment it starts on. It then
 * subscribes to the navigation provider's ViewChanged event. Each page change replaces View and
 * splits that page's buttons into LeftButtons and RightButtons on the UI thread, and each setter
 * raises PropertyChanged for binding. SetUpEnvironment writes the selection into the settings
 * stored under the cache's InstanceName. DisableProfessionalMode saves the picker as off in the
 * exe configuration and resets the selection to Production.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// The shell: shows the page the navigation provider changed to, with its buttons split by
    /// side, and the environment picker, which is visible only in professional mode (appSetting
    /// EnvironmentPicker).
    /// </summary>
    public class MainWindowViewModel : IMainWindowViewModel
    {
        /// <summary>
        /// Fallback used when the picker is off, when the configured name matches no environment,
        /// or when the selection is blank.
        /// </summary>
        private const string DefaultEnvironment = "Production";
        private readonly ISettingsFactory _settingsFactory;
        private readonly IVolatileCache _cache;
        private object _view;
        private List<PageButton> _leftButtons;
        private List<PageButton> _rightButtons;
        private string _selectedEnvironment;
        private Visibility _professionalModeVisibility;

        public MainWindowViewModel(INavigationProvider navigationProvider, ISettingsFactory settingsFactory,
            IVolatileCache cache, IList<IEnvironment> environments)
        {
            _settingsFactory = settingsFactory;
            _cache = cache;
            Environments = environments;

            // A missing or unparsable value such as "yes" leaves professionalMode false, because
            // TryParse sets its out value to false on failure; "True" and "true" both turn it on.
            bool.TryParse(ConfigurationManager.AppSettings["EnvironmentPicker"], out var professionalMode);
            _professionalModeVisibility = professionalMode ? Visibility.Visible : Visibility.Collapsed;
            // In professional mode the picker starts on the configured environment; otherwise
            // every environment is Production.
            var configured = ConfigurationManager.AppSettings["Environment"];
            // The match ignores case but keeps the environment's own spelling: configured "test"
            // with an environment named "Test" selects "Test". An unknown or missing name selects
            // Production.
            _selectedEnvironment = professionalMode
                ? environments.FirstOrDefault(e => string.Equals(e.Environment, configured, StringComparison.OrdinalIgnoreCase))?.Environment ?? DefaultEnvironment
                : DefaultEnvironment;

            // Until the first ViewChanged arrives, View and both button lists stay null.
            navigationProvider.ViewChanged += OnViewChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<IEnvironment> Environments { get; }

        public object View
        {
            get => _view;
            private set
            {
                _view = value;
                OnPropertyChanged(nameof(View));
            }
        }

        public List<PageButton> LeftButtons
        {
            get => _leftButtons;
            private set
            {
                _leftButtons = value;
                OnPropertyChanged(nameof(LeftButtons));
            }
        }

        public List<PageButton> RightButtons
        {
            get => _rightButtons;
            private set
            {
                _rightButtons = value;
                OnPropertyChanged(nameof(RightButtons));
            }
        }

        public string SelectedEnvironment
        {
            get => _selectedEnvironment;
            set
            {
                _selectedEnvironment = value;
                OnPropertyChanged(nameof(SelectedEnvironment));
            }
        }

        public Visibility ProfessionalModeVisibility
        {
            get => _professionalModeVisibility;
            set
            {
                _professionalModeVisibility = value;
                OnPropertyChanged(nameof(ProfessionalModeVisibility));
            }
        }

        /// <summary>
        /// Stores the selected environment as the current instance's environment and returns its
        /// name, one of the IEnvironment.Environment names.
        /// </summary>
        public string SetUpEnvironment()
        {
            var environment = string.IsNullOrWhiteSpace(SelectedEnvironment) ? DefaultEnvironment : SelectedEnvironment;

            // The settings object is fetched or created, then written back under the same
            // InstanceName key.
            var settings = _settingsFactory.GetOrCreateSetting<IEnvironmentSettings>(_cache.InstanceName);
            settings.CurrentEnvironment = environment;
            _settingsFactory.StoreSettingInstance(settings, _cache.InstanceName);

            return environment;
        }

        /// <summary>
        /// Turns the picker off in the configuration file and goes back to Production.
        /// </summary>
        public void DisableProfessionalMode()
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["EnvironmentPicker"].Value = "false";
            config.Save(ConfigurationSaveMode.Modified);
            // Saving with Modified writes only the changed settings; RefreshSection makes later
            // AppSettings reads see the saved value instead of the cached one.
            ConfigurationManager.RefreshSection("appSettings");

            // The in-memory state is reset as well, so the picker hides at once.
            ProfessionalModeVisibility = Visibility.Collapsed;
            SelectedEnvironment = DefaultEnvironment;
        }

        /// <summary>
        /// Navigation may run on a worker thread, so the page is shown through the dispatcher.
        /// </summary>
        private void OnViewChanged(object sender, ViewChangedEventArgs args)
        {
            // Invoke blocks the raising thread until the view and the buttons are updated.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A null view yields an empty button list, so both sides become empty lists rather
                // than null.
                var buttons = args.View?.Buttons ?? new List<PageButton>();
                View = args.View;
                // Each side keeps the order in which the page listed its buttons.
                LeftButtons = buttons.Where(b => b.Alignment == ButtonAlignment.Left).ToList();
                RightButtons = buttons.Where(b => b.Alignment == ButtonAlignment.Right).ToList();
            });
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
