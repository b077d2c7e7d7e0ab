/*
 * Shows a WPF page where practices, grouped by enterprise, are switched on or off for patient API
 * access, and where a patient API environment is chosen from the executable's configuration file.
 * Initialize builds the checkbox list from the site's service users, loads the environments and
 * then checks Advanced Audit. Update and Validate first copy the checkbox states into the shared
 * ServiceUser objects through SelectEnterprisePractice, then call the service user manager for
 * each practice and colour its row green or red. The generated visual tree is the state these
 * methods share: rows are found again by matching a Label to the enterprise name and a TextBlock
 * to the practice name. Progress text goes through Progress<string> into ProgressStatus on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using GalraNo.Api.Nexus.Common.Errors;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using GalraNo.Api.Nexus.ServiceManager.Properties;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
	public class ConfigurePatientApiAccessViewModel : IConfigurePatientApiAccessViewModel, INotifyPropertyChanged, IViewModelInitializer<string>
	{
		private bool _validateEnabled = true;
		private readonly ILogger _logger;
		/// <summary>
		/// Users whose row has been read by SelectEnterprisePractice; they are the same objects as
		/// in _serviceUsers, so ActiveStatus written here is seen through both lists. Initialize
		/// creates it empty.
		/// </summary>
		private List<ServiceUser> _selectedServiceUsers;
		private readonly IVolatileCache _volatileCache;
		private readonly IServiceUserManager _serviceUserManager;
		private readonly IDatabaseEngine _databaseEngine;
		private readonly INavigationProvider _navigationProvider;
		private readonly IFhirEnvironment _fhirEnvironment;
		private bool _backEnabled;
		/// <summary>
		/// After Initialize this holds a single root StackPanel with one child StackPanel per
		/// enterprise, and every lookup takes it with FirstOrDefault.
		/// </summary>
		private ObservableCollection<StackPanel> _configurePatientApiAccessListChildren;
		private ObservableCollection<PatientPortalEnvironment> _patientPortalEnvironments;
		private PatientPortalEnvironment _selectedPatientPortalEnvironment;
		/// <summary>
		/// One entry per configuration section, holding every URL pair from that section; Update
		/// reads its EhrUrl from here. It stays null when the Production or Testing section group
		/// is missing.
		/// </summary>
		private List<PatientPortalEnvironment> _internalSelectedPatientPortalEnvironment;
		private bool _isSelectedPatientPortalEnvironmentEnabled;
		private string _progressStatus;
		private List<ServiceUser> _serviceUsers;
		private bool _updateEnabled;
		private Brush _progressStatusColor;
		private bool _isSelectAllChecked;
		private readonly ISettingsFactory _settings;
		private readonly ICurrentEnvironment _currentEnvironment;

		public ConfigurePatientApiAccessViewModel(IVolatileCache volatileCache, IServiceUserManager serviceUserManager, ILogger logger, IDatabaseEngine databaseEngine, INavigationProvider navigationProvider, IFhirEnvironment fhirEnvironment, ISettingsFactory settings, ICurrentEnvironment currentEnvironment)
        {
            _volatileCache = volatileCache;
            _serviceUserManager = serviceUserManager;
            _logger = logger;
            _databaseEngine = databaseEngine;
            _navigationProvider = navigationProvider;
            _fhirEnvironment = fhirEnvironment;
            _settings = settings;
            _currentEnvironment = currentEnvironment;
        }

        public Brush ProgressStatusColor
        {
	        get => _progressStatusColor;
	        set
	        {
		        _progressStatusColor = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressStatusColor)));
	        }
        }

        public bool IsSelectedPatientPortalEnvironmentEnabled
        {
	        get => _isSelectedPatientPortalEnvironmentEnabled;
	        set
	        {
		        _isSelectedPatientPortalEnvironmentEnabled = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectedPatientPortalEnvironmentEnabled)));
	        }
        }

        public ObservableCollection<StackPanel> ConfigurePatientApiAccessListChildren
        {
	        get => _configurePatientApiAccessListChildren;
	        set
	        {
		        _configurePatientApiAccessListChildren = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigurePatientApiAccessListChildren)));
	        }
        }

        public ObservableCollection<PatientPortalEnvironment> PatientPortalEnvironments
        {
	        get => _patientPortalEnvironments;
	        set
	        {
		        _patientPortalEnvironments = value;
		         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PatientPortalEnvironments)));
	        }
        }

        public PatientPortalEnvironment SelectedPatientPortalEnvironment
        {
	        get => _selectedPatientPortalEnvironment;
	        set
	        {
		        _selectedPatientPortalEnvironment = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedPatientPortalEnvironment)));
	        }
        }

        public string ProgressStatus
        {
	        get => _progressStatus;
	        set
	        {
		        _progressStatus = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressStatus)));
	        }
        }

        public bool ValidateEnabled
        {
	        get => _validateEnabled;
	        set
	        {
		        _validateEnabled = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidateEnabled)));
	        }
        }

        public bool UpdateEnabled
        {
	        get => _updateEnabled;
	        set
	        {
		        _updateEnabled = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateEnabled)));
	        }
        }

        public bool BackEnabled
        {
	        get => _backEnabled;
	        set
	        {
		        _backEnabled = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackEnabled)));
	        }
        }

        public bool IsSelectAllChecked
        {
	        get => _isSelectAllChecked;
	        set
	        {
		        _isSelectAllChecked = value;
		        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectAllChecked)));
	        }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Order matters: the collection and _selectedServiceUsers must exist before the list is
        /// built and read, and creating them anew lets a second call start from an empty page.
        /// </summary>
        public void Initialize(params string[] data)
		{
			ProgressStatus = string.Empty;
			ConfigurePatientApiAccessListChildren = new ObservableCollection<StackPanel>();
			_selectedServiceUsers = new List<ServiceUser>();
			DisplayPractices();
			DisplayPatientPortalEnvironments();
			CheckIfAdvancedAuditIsEnabled();
		}

		/// <summary>
		/// Each enterprise panel holds a Label, a divider, then a DockPanel and a divider per
		/// practice; SelectEnterprisePractice, DisplayStatus and the select-all handler rely on
		/// this layout.
		/// </summary>
		private void DisplayPractices()
		{
			IsSelectAllChecked = true;
			IsSelectedPatientPortalEnvironmentEnabled = true;

			var gcn = _databaseEngine.GetGcn();
			var siteId = _databaseEngine.GetSiteId(gcn);

			_serviceUsers = _serviceUserManager.GetServiceUsers(siteId, gcn);

			var companyGroups = _serviceUsers.GroupBy(x => x.EnterpriseName).OrderBy(x => x.Key);

			// Stays true only while no practice is active. With practices A active and B inactive
			// it ends false, and IsSelectAllChecked ends false because of B.
			var hasInactiveStatus = true;
			var firstStackPanel = new StackPanel();

			foreach (var companyGroup in companyGroups)
			{
				var enterpriseStackPanel = new StackPanel();

				var enterpriseLabel = new Label
				{
					Content = companyGroup.Key,
					FontSize = 16,
					FontWeight = FontWeights.Bold,
					HorizontalContentAlignment = HorizontalAlignment.Center
				};

				enterpriseStackPanel.Children.Add(enterpriseLabel);

				var topBorder = CreateDivider();
				enterpriseStackPanel.Children.Add(topBorder);

				foreach (var practice in companyGroup.OrderBy(x => x.PracticeName))
				{
					var practiceCheckbox = new CheckBox
					{
						IsChecked = true
					};

					// Any inactive practice clears select-all, and one active practice is enough
					// to clear hasInactiveStatus.
					if (practice.ActiveStatus)
					{
						hasInactiveStatus = false;
					}
					else
					{
						IsSelectAllChecked = false;
					}

					var bottomBorder = CreateDivider();

					var practiceDockPanel = new DockPanel();
					var practiceTextBlock = new TextBlock
					{
						Text = practice.PracticeName,
						FontSize = 16,
						Margin = new Thickness(10, 0, 0, 0),
						MaxWidth = 190,
						TextWrapping = TextWrapping.Wrap
					};

					// The state is set before the handlers are attached, so building the list does
					// not fire CheckboxToggleEvent or enable Update.
					practiceCheckbox.IsChecked = practice.ActiveStatus;
					practiceCheckbox.Checked += CheckboxToggleEvent;
					practiceCheckbox.Unchecked += CheckboxToggleEvent;

					practiceCheckbox.Padding = new Thickness(330, 0, 0, 0);
					practiceCheckbox.Margin = new Thickness(0, 0, 10, 0);
					practiceCheckbox.FlowDirection = FlowDirection.RightToLeft;

					DockPanel.SetDock(practiceCheckbox, Dock.Right);
					DockPanel.SetDock(practiceTextBlock, Dock.Left);

					practiceDockPanel.Children.Add(practiceCheckbox);
					practiceDockPanel.Children.Add(practiceTextBlock);

					enterpriseStackPanel.Children.Add(practiceDockPanel);
					enterpriseStackPanel.Children.Add(bottomBorder);
				}

				firstStackPanel.Children.Add(enterpriseStackPanel);
			}

			// The collection is bound to the view, so it is changed on the UI thread.
			Application.Current.Dispatcher.Invoke(() =>
			{
				ConfigurePatientApiAccessListChildren.Add(firstStackPanel);
			});

			// With no active practice, including when there are no users at all, Validate is
			// turned off and the environment can still be chosen; with at least one active
			// practice the environment picker is locked instead.
			if (hasInactiveStatus)
			{
				ValidateEnabled = false;
			}
			else
			{
				IsSelectedPatientPortalEnvironmentEnabled = false;
			}
		}

		private void DisplayPatientPortalEnvironments()
		{
			PatientPortalEnvironments = new ObservableCollection<PatientPortalEnvironment>();
			ConfigurationSectionGroup sectionGroup = null;
			// The group is chosen by the current environment's name compared in lower case, so
			// "Production" in any casing reads the Production group and every other name reads
			// Testing.
			Configuration configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
			if (_currentEnvironment.GetCurrentEnvironment().Environment.ToLower() == "production")
				sectionGroup = configuration.SectionGroups["Production"];
			else
				sectionGroup = configuration.SectionGroups["Testing"];


			if (sectionGroup != null)
			{
				var doc = new XmlDocument();

				_internalSelectedPatientPortalEnvironment = new List<PatientPortalEnvironment>();

				foreach (ConfigurationSection item in sectionGroup.Sections)
				{
					string rawXml = item.SectionInformation.GetRawXml();

					// The root element's name becomes the environment Value, and "Patient API "
					// plus that name is shown. A section whose root is Alpha appears as "Patient
					// API Alpha".
					doc.LoadXml(rawXml);

					var sectionElement = doc.ChildNodes[0];

					Application.Current.Dispatcher.Invoke(() =>
					{
						PatientPortalEnvironments.Add(new PatientPortalEnvironment("Patient API " + sectionElement.Name, sectionElement.Name));
					});

					// Each child with attributes adds one pair, using the first attribute's value
					// as key and the second's as value. The first child creates the entry and
					// later children add to it, so one section yields one entry with all its URLs.
					// Nodes with null Attributes, such as comments, are skipped.
					foreach (XmlNode urlNode in sectionElement)
					{
						var environment = new PatientPortalEnvironment("Patient API " + urlNode.ParentNode.Name, urlNode.ParentNode.Name);

						if (urlNode.Attributes != null)
						{
							environment.Urls.Add(urlNode.Attributes[0].Value, urlNode.Attributes[1].Value);

							var foundIndex = _internalSelectedPatientPortalEnvironment.FindIndex(c => c.Value == urlNode.ParentNode.Name);

							if (foundIndex >= 0)
							{
								_internalSelectedPatientPortalEnvironment[foundIndex].Urls.Add(urlNode.Attributes[0].Value, urlNode.Attributes[1].Value);
							}
							else
							{
								_internalSelectedPatientPortalEnvironment.Add(environment);
							}
						}
					}
				}

				// The stored choice is kept per instance name from the volatile cache.
				var settings = _settings.GetOrCreateSetting<IFhirEnvironment>(_volatileCache.InstanceName);

				// True when no environment is stored or when the stored name equals no listed
				// Value. The first listed environment is then used, which needs at least
				// one section in the group.
				var useFirstEnvironment = string.IsNullOrWhiteSpace(settings.SelectedFhirEnvironment) ||
				                                 !PatientPortalEnvironments.Any(x => x.Value == settings.SelectedFhirEnvironment);

				// When the stored name matches a listed Value, a new instance with the same Value
				// and display text is assigned rather than the list entry.
				SelectedPatientPortalEnvironment = useFirstEnvironment ? PatientPortalEnvironments.First() :
					new PatientPortalEnvironment("Patient API " + settings.SelectedFhirEnvironment, settings.SelectedFhirEnvironment);
			}
		}

		private void CheckIfAdvancedAuditIsEnabled()
		{
			// The prompt appears only when the database reports Advanced Audit as off; answering
			// Yes keeps the page open.
			if (!_databaseEngine.CheckIfAdvancedAuditIsEnabled())
			{
				_logger.Debug("Advanced Audit is not enabled");
				var choice = InstallerMessageBox.ShowMessage($"We have detected that Advanced Audit is not enabled.{Environment.NewLine}Do you want to continue?", "Advanced Audit is not enabled.", System.Windows.Forms.MessageBoxButtons.YesNo, false, null);

				// Any answer but Yes leaves the page. This runs inside the Load that shows the page,
				// so going back is queued until that Load has shown it.
				if (choice != System.Windows.Forms.DialogResult.Yes)
				{
					Application.Current.Dispatcher.BeginInvoke(new Action(() => _navigationProvider.Back()));
				}
			}
		}

		/// <summary>
		/// Progress&lt;string&gt; posts ProgressChanged to the context it was created on, and the
		/// handler is removed after the run so the UI does not react to any later reports from this
		/// instance.
		/// </summary>
		private async Task UpdateTask()
		{
			var progress = new Progress<string>();
			progress.ProgressChanged += OnProgressChanged;
			await UpdateTask(progress);
			progress.ProgressChanged -= OnProgressChanged;
		}

		public async Task Update()
		{
			await UpdateTask();
		}

		/// <summary>
		/// Checkbox states are copied into the users first, so every later step sees what the user
		/// ticked. All buttons are then locked for the run.
		/// </summary>
		private async Task UpdateTask(IProgress<string> progress)
		{
			Application.Current.Dispatcher.Invoke(SelectEnterprisePractice);
			BackEnabled = false;
			UpdateEnabled = false;
			IsSelectedPatientPortalEnvironmentEnabled = false;

			var stackPanel = ConfigurePatientApiAccessListChildren.FirstOrDefault();
			// Throwing here is outside the try below, so the exception reaches the caller of
			// Update. The saved EHR URL must come from a URL pair whose key is EhrUrl.
			var index = _internalSelectedPatientPortalEnvironment.FindIndex(c => c.Value == SelectedPatientPortalEnvironment.Value);

			if (index >= 0)
			{
				var storedItem = _internalSelectedPatientPortalEnvironment[index];

				_fhirEnvironment.SelectedFhirEnvironment = SelectedPatientPortalEnvironment.Value;
				_fhirEnvironment.SelectedEhrFhirUrl = storedItem.Urls["EhrUrl"];

				// The environment is stored before the list is checked, so it is saved even when
				// no practice rows exist.
				_settings.StoreSettingInstance(_fhirEnvironment, _volatileCache.InstanceName);
			}
			else
			{
				throw new Exception("Could not find stored key in settings");
			}

			if (stackPanel == null)
			{
				return;
			}

			ClearStatus(stackPanel);

			// The cleared colours stay visible for 1.5 seconds before new results are shown.
			await Task.Delay(1500);

			try
			{
				var gcn = _databaseEngine.GetGcn();
				var siteId = _databaseEngine.GetSiteId(gcn);

				var installerErrors = new List<InstallerError>();

				// After SelectEnterprisePractice this holds the user of every row, not only the
				// checked ones, so each practice gets its status updated.
				foreach (var user in _selectedServiceUsers)
				{
					ServiceManager.Model.ServiceAccount serviceAccount = null;

					try
					{
						serviceAccount = _serviceUserManager.UpdateServiceUserStatus(user, siteId, gcn, progress);
					}
					catch (Exception e)
					{
						installerErrors.Add(new InstallerError
						{
							Message = $"Error occurred while registering/unregistering service user from enterprise {user.EnterpriseName} and practice {user.PracticeName}",
							Details = $"Exception:{e}{Environment.NewLine}Inner Exception:{e.InnerException}",
							Exception = e
						});

						ProgressStatusColor = Brushes.DarkRed;
					}

					if (serviceAccount != null)
					{
						if (user.ActiveStatus)
						{
							_logger.Info($"Service account found for Enterprise: {user.EnterpriseId}, Practice: {user.PracticeId}. Attempting GetLoginDefaults.");

							if (await _serviceUserManager.GetLoginDefaults(
								serviceAccount.UserName,
								serviceAccount.Password))
							{
								progress.Report($"{user.PracticeName} validation succeeded.");
								DisplayStatus(stackPanel, user, Brushes.DarkGreen);
							}
							else
							{
								progress.Report($"{user.PracticeName} validation failed.");
								installerErrors.Add(new InstallerError
								{
									Message = $"Failed to get login defaults for Enterprise: {user.EnterpriseName}, Practice: {user.PracticeName}.",
									Details = null
								});
								DisplayStatus(stackPanel, user, Brushes.DarkRed);
							}
						}
						else
						{
							ProgressStatus = $"{user.PracticeName} is inactive.";
						}

						// Recorded only when an account came back; Validate later checks only
						// users whose current and previous status are both active.
						user.PreviousActiveStatus = user.ActiveStatus;
					}
					else
					{
						installerErrors.Add(new InstallerError
						{
							Message = $"Failed to find service account for Enterprise: {user.EnterpriseName}, Practice: {user.PracticeName}.",
							Details = null
						});

						_logger.Info($"Failed to find service account for Enterprise: {user.EnterpriseId}, Practice: {user.PracticeId}.");

						progress.Report($"{user.PracticeName}  was not registered/unregistered. Please check the installer and PLSR logs for more information.");

						ProgressStatusColor = Brushes.DarkRed;

						Application.Current.Dispatcher.Invoke(() =>
						{
							var child = stackPanel.Children.OfType<StackPanel>().FirstOrDefault(x => x.Children.OfType<Label>().SingleOrDefault(y => (string)y.Content == user.EnterpriseName) != null)?
								.Children.OfType<DockPanel>().FirstOrDefault(x => x.Children.OfType<TextBlock>().FirstOrDefault(y => y.Text == user.PracticeName) != null)?
								.Children.OfType<CheckBox>().FirstOrDefault();

							if (child != null)
							{
								// Unchecking without the handler keeps Update from being turned on
								// again by this change. The user's ActiveStatus is only changed at
								// the next SelectEnterprisePractice.
								UncheckWithoutFiringEvent(child);
							}
						});
					}
				}

				// The EHR URL is written to the database only when every practice succeeded;
				// otherwise the error list page is loaded with all collected errors.
				if (installerErrors.Count <= 0)
				{
					_databaseEngine.AddEhrFhirUrl(_fhirEnvironment.SelectedEhrFhirUrl);
					ProgressStatusColor = Brushes.DarkGreen;
					progress.Report("All Practices configured successfully.");
				}
				else
				{
					progress.Report(string.Empty);
					
					_navigationProvider.Load<ErrorList, InstallerErrorDetails>(new InstallerErrorDetails
					{
						Errors = installerErrors
					});
				}
			}
			catch (Exception ex)
			{
				progress.Report(ex.Message);
				_logger.Error($"Exception: {ex}");
				_logger.Error($"InnerException: {ex.InnerException}");
			}

			// Validate is switched on when any displayed user is now active; this works because
			// ActiveStatus was written into these shared objects.
			foreach (var enterpriseGroup in _serviceUsers.GroupBy(x => x.EnterpriseName))
			{
				foreach (var user in enterpriseGroup)
				{
					if (user.ActiveStatus)
					{
						ValidateEnabled = true;
						break;
					}
				}
			}

			// When Validate is still off, the environment picker is unlocked again. For example,
			// with every box unchecked and Validate off since loading, the environment can be
			// changed after the run. Update stays off until a checkbox changes.
			if (!ValidateEnabled)
			{
				IsSelectedPatientPortalEnvironmentEnabled = true;
			}

			BackEnabled = true;
		}

		public async Task Validate()
		{
			await ValidateTask();
		}

		private async Task ValidateTask()
		{
			var progress = new Progress<string>();
			progress.ProgressChanged += OnProgressChanged;

			await ValidateTask(progress);

			progress.ProgressChanged -= OnProgressChanged;
		}

		private async Task ValidateTask(IProgress<string> progress)
		{
			var stackPanel = ConfigurePatientApiAccessListChildren.FirstOrDefault();
		
			// Without a list the method returns before any button is locked.
			if (stackPanel == null)
			{
				return;
			}

			Application.Current.Dispatcher.Invoke(SelectEnterprisePractice);

			ClearStatus(stackPanel);
			ValidateEnabled = false;
			IsSelectedPatientPortalEnvironmentEnabled = false;
			BackEnabled = false;

			await Task.Delay(1500);

			try
			{
				// Only practices that are ticked now and were active after the last successful
				// update are checked. Each one's account is looked up by ID and tested by fetching
				// login defaults.
				foreach (var user in _selectedServiceUsers.Where(x=>x.ActiveStatus && x.PreviousActiveStatus))
				{
					var account = _serviceUserManager.GetServiceAccount(user.EnterpriseId, user.PracticeId);

					if (account != null)
					{
						progress.Report($"Service account found for Enterprise: {user.EnterpriseName}, Practice: {user.PracticeName}.");
						_logger.Info($"Service account found for Enterprise: {user.EnterpriseId}, Practice: {user.PracticeId}.");

						if (await _serviceUserManager.GetLoginDefaults(account.UserName, account.Password))
						{
							DisplayStatus(stackPanel, user, Brushes.DarkGreen);
							progress.Report($"Successfully retrieved login defaults for User: {account.UserName}, Email: {account.Email}.");
						}
						else
						{
							DisplayStatus(stackPanel, user, Brushes.DarkRed);
							progress.Report($"Failed to get login defaults for User: {account.UserName}, Email: {account.Email}.");
						}
					}
					else
					{
						progress.Report($"Failed to find service account for Enterprise: {user.EnterpriseName}, Practice: {user.PracticeName}.");
						_logger.Info($"Failed to find service account for Enterprise: {user.EnterpriseId}, Practice: {user.PracticeId}.");
					}
				}
			}
			catch (Exception e)
			{
				progress.Report(e.Message);
				_logger.Error($"Exception: {e}");
				_logger.Error($"InnerException: {e.InnerException}");
			}

			// Validate and Back come back on whether the checks passed or failed.
			ValidateEnabled = true;
			BackEnabled = true;
		}

		/// <summary>
		/// Matches by text, so with two practices of the same name in one enterprise the first row
		/// is coloured. The overall status colour is set even when no row matches.
		/// </summary>
		private void DisplayStatus(StackPanel stackPanel, ServiceUser user, SolidColorBrush solidColorBrush)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				var childStackPanel = stackPanel.Children.OfType<StackPanel>()
					.FirstOrDefault(x => x.Children.OfType<Label>().SingleOrDefault(y => (string)y.Content == user.EnterpriseName) != null);

				var childDockPanel =
					childStackPanel?.Children.OfType<DockPanel>().FirstOrDefault(x => x.Children.OfType<TextBlock>().FirstOrDefault(y => y.Text == user.PracticeName) != null);

				var childDockPanelCheckBox = childDockPanel?.Children.OfType<CheckBox>().FirstOrDefault();

				if (childDockPanelCheckBox != null)
				{
					childDockPanelCheckBox.Background = solidColorBrush;
					childDockPanelCheckBox.Foreground = solidColorBrush;
				}

				ProgressStatusColor = solidColorBrush;
			});
		}

		private void ClearStatus(StackPanel stackPanel)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				var checkBoxes = stackPanel.Children.OfType<StackPanel>().SelectMany(x => x.Children.OfType<DockPanel>().SelectMany(y => y.Children.OfType<CheckBox>()));

				foreach (var checkBox in checkBoxes)
				{
					// ClearValue drops the locally set colour, so the control's style or default
					// colour applies again.
					checkBox.ClearValue(Control.BackgroundProperty);
					checkBox.ClearValue(Control.ForegroundProperty);
				}

				ProgressStatusColor = Brushes.Black;
			});
		}

		/// <summary>
		/// Handler for the select-all box. An indeterminate state counts as unchecked. Each
		/// practice box whose state changes fires its Checked or Unchecked event, which turns
		/// Update on.
		/// </summary>
		public void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			var value = false;

			CheckBox selectAllCheckBox = (CheckBox)sender;

			if (selectAllCheckBox.IsChecked.HasValue)
			{
				if ((bool)selectAllCheckBox.IsChecked)
				{
					value = true;
				}
			}

			var stackPanel = ConfigurePatientApiAccessListChildren.FirstOrDefault();

			if (stackPanel != null)
			{
				foreach (var panel in stackPanel.Children)
				{
					// The root panel holds only enterprise StackPanels, so the cast holds for the
					// list built in DisplayPractices.
					foreach (var child in ((StackPanel)panel).Children)
					{
						if (child is DockPanel)
						{
							var childCheckbox = ((DockPanel)child).Children.OfType<CheckBox>().FirstOrDefault();

							if (childCheckbox != null)
							{
								childCheckbox.IsChecked = value;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unchecking a box that is already unchecked raises no event, so the detach matters only
		/// when the box was checked.
		/// </summary>
		private void UncheckWithoutFiringEvent(CheckBox checkbox)
		{
			checkbox.Unchecked -= CheckboxToggleEvent;
			checkbox.IsChecked = false;
			checkbox.Unchecked += CheckboxToggleEvent;
		}

		/// <summary>
		/// Reads the controls, so it is called through the dispatcher. The Label sets the current
		/// enterprise for the rows that follow, and dividers are skipped.
		/// </summary>
		private void SelectEnterprisePractice()
		{
			var stackPanel = ConfigurePatientApiAccessListChildren.FirstOrDefault();

			if (stackPanel == null)
			{
				return;
			}

			foreach (var child in stackPanel.Children)
			{
				if (child is StackPanel childStackPanel)
				{
					var enterprise = string.Empty;

					foreach (var childStackPanelChild in childStackPanel.Children)
					{
						if (childStackPanelChild is Label childStackPanelLabel)
						{
							enterprise = childStackPanelLabel.Content.ToString();
						}
						else if (!(childStackPanelChild is Rectangle))
						{
							if (childStackPanelChild is DockPanel childStackPanelDockPanel)
							{
								var childStackPanelCheckBox =
									childStackPanelDockPanel.Children.OfType<CheckBox>().FirstOrDefault();

								var childStackPanelTextBlock =
									childStackPanelDockPanel.Children.OfType<TextBlock>().FirstOrDefault();

								var user = _selectedServiceUsers.FirstOrDefault(x =>
									childStackPanelTextBlock != null &&
									x.EnterpriseName.Equals(enterprise) &&
									x.PracticeName.Equals(childStackPanelTextBlock.Text));

								// A row's user is added the first time the row is read, so after
								// one call the list holds every row. First throws when a row
								// matches no user, so every row must match an enterprise and
								// practice name in _serviceUsers. With P1 ticked and P2 unticked
								// under enterprise E, both users are added with ActiveStatus true
								// and false.
								if (user == null)
								{
									user = _serviceUsers.First(x =>
										childStackPanelTextBlock != null &&
										x.EnterpriseName.Equals(enterprise) &&
										x.PracticeName.Equals(childStackPanelTextBlock.Text));

									_selectedServiceUsers.Add(user);
								}

								var isChecked = childStackPanelCheckBox?.IsChecked;

								// A null state from a three-state box leaves the user's status as
								// it was.
								if (isChecked != null)
								{
									user.ActiveStatus = (bool)isChecked;
								}
							}
						}
					}
				}
			}
		}

		private void OnProgressChanged(object sender, string e)
		{
			_logger.Debug(e);
			// Invoke runs the assignment at once when called on the UI thread and otherwise
			// marshals it there.
			Application.Current.Dispatcher.Invoke(() => ProgressStatus = e);
		}

		/// <summary>
		/// With no argument, the caller's member name is used as the property name.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// A new Rectangle is created on each call because a WPF element can have only one parent.
		/// </summary>
		private Rectangle CreateDivider()
		{
			return new Rectangle
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Height = 2,
				Stroke = Brushes.LightGray,
				Margin = new Thickness(0, 8, 0, 8)
			};
		}

		/// <summary>
		/// After any practice box changes, Validate is off and Update is on until Update runs and
		/// re-evaluates Validate.
		/// </summary>
		private void CheckboxToggleEvent(object sender, RoutedEventArgs e)
		{
			ValidateEnabled = false;
			UpdateEnabled = true;
		}

		/// <summary>
		/// Loads the Operation view directly.
		/// </summary>
		public void Back()
		{
			_navigationProvider.Load<Operation>();
		}
	}
}
