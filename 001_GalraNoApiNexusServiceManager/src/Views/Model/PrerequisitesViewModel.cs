/*
 * View model for an installer's prerequisites page. Initialize starts the prerequisite check,
 * removes a leftover "WcfSysExeSvc" service while the check runs, and then waits for the check to
 * finish. The check maps each engine result to a status text and colour in PrerequisitesList. It
 * also drives the Enabled, ShowStopperText and ShowStopperVisibility properties that gate moving
 * on, and Next loads the Environments page in the background. Every property setter raises
 * PropertyChanged so bound controls refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Properties;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
	public class PrerequisitesViewModel : IPrerequisitesViewModel, INotifyPropertyChanged, IViewModelInitializer<string>
	{
		private readonly ILogger _logger;
		private readonly INavigationProvider _navigationProvider;
		private readonly IPrerequisitesEngine _preRequisitesEngine;
		private bool _enabled;
		private ObservableCollection<PrerequisitesModel> _preRequisitesList;
		private bool _processing;
		private string _showStopperText;
		private Visibility _showStopperVisibility;
		private readonly IServiceInformationEngine _serviceInformationEngine;
		private readonly IUninstallServicesEngine _uninstallServicesEngine;
		private readonly IInstallInfoProvider _installHelper;

		public PrerequisitesViewModel(IInstallInfoProvider installHelper, INavigationProvider navigationProvider, IPrerequisitesEngine preRequisitesEngine, ILogger logger, IServiceInformationEngine serviceInformationEngine, IUninstallServicesEngine uninstallServicesEngine)
		{
			_navigationProvider = navigationProvider;
			_preRequisitesEngine = preRequisitesEngine;
			_logger = logger;
			_serviceInformationEngine = serviceInformationEngine;
			_uninstallServicesEngine = uninstallServicesEngine;
			_installHelper = installHelper;
		}

		public string Title
		{
			// The title is built from the configured application name, so a name of "Setup" gives
			// "Setup Prerequisites".
			get { return _installHelper.ApplicationName() + " Prerequisites"; }
		}

		public Visibility ShowStopperVisibility
		{
			get { return _showStopperVisibility; }
			set
			{
				_showStopperVisibility = value;
				OnPropertyChanged();
			}
		}

		public string ShowStopperText
		{
			get { return _showStopperText; }
			set
			{
				_showStopperText = value;
				OnPropertyChanged();
			}
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				OnPropertyChanged();
			}
		}

		public bool Processing
		{
			get { return _processing; }
			set
			{
				_processing = value;
				OnPropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ObservableCollection<PrerequisitesModel> PrerequisitesList
		{
			get { return _preRequisitesList; }
			set
			{
				_preRequisitesList = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// RunCheckAsync runs synchronously up to its first await before DeleteServiceHelper is
		/// called, so the service removal overlaps the pending engine check. Awaiting preReqTask
		/// afterwards lets the check finish before Initialize returns.
		/// </summary>
		public async void Initialize(params string[] data)
		{
			var preReqTask = RunCheckAsync();

			DeleteServiceHelper();

			await preReqTask;
		}

		public async Task RunCheck()
		{
			await RunCheckAsync();
		}

		/// <summary>
		///     Navigates to next page of the installer.
		///     If error, logs it
		/// </summary>
		public async Task Next()
		{
			// Processing stays true until the finally block, even when loading the next page
			// throws and the error is only logged.
			Processing = true;
			try
			{
				Processing = true;

				// The page load runs on a thread-pool thread, so the caller is not blocked while
				// the Environments page is created.
				await Task.Run(() => { _navigationProvider.Load<Environments>(); });

				Processing = false;
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
			finally
			{
				Processing = false;
			}
		}


		private void DeleteServiceHelper()
		{
			var services = _serviceInformationEngine.LoadServices();

			// Nothing is stopped or deleted unless the loaded service list contains a service with
			// exactly this name.
			if (services.Any(a => a.Name == "WcfSysExeSvc"))
			{
				// Stopping and deleting are wrapped separately, so a failed stop is logged and the
				// delete through sc.exe is still attempted.
				try
				{
					using (var sc = new ServiceController("WcfSysExeSvc"))
					{
						sc.Stop();
						// The code waits for the Stopped state before the delete call, so the
						// service is no longer running when sc.exe removes it.
						sc.WaitForStatus(ServiceControllerStatus.Stopped);
					}
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}

				try
				{
					_uninstallServicesEngine.DeleteService("sc.exe", "delete \"WcfSysExeSvc\"");
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}
			}
		}

		private async Task DisplayPrerequisiteInformation()
		{
			// A new list is assigned first, so results from an earlier run are dropped and the
			// binding sees the replacement.
			PrerequisitesList = new ObservableCollection<PrerequisitesModel>();

			try
			{
				_logger.Debug("Calling IPrerequisitesEngine.RunPrerequisitesCheck()");

				var prerequisitesResults = await _preRequisitesEngine.RunPrerequisitesCheck();

				var showStopper = false;

				foreach (var prerequisiteItem in prerequisitesResults)
				{

					string status;
					Brush fontColor;

					if (prerequisiteItem.Passed)
					{
						status = "Passed";
						fontColor = Brushes.DarkGreen;
					}
					else
					{
						// Only the ShowStopper severity sets the blocking flag. Any severity other
						// than ShowStopper or Warning is shown as "Failed" in red but does not
						// block.
						switch (prerequisiteItem.Severity)
						{
							case PrerequisiteSeverity.ShowStopper:
								fontColor = Brushes.DarkRed;
								showStopper = true;
								status = "Failed";
								break;
							case PrerequisiteSeverity.Warning:
								fontColor = Brushes.DarkOrange;
								status = "Warning";
								break;
							default:
								status = "Failed";
								fontColor = Brushes.DarkRed;
								break;
						}
					}

					// Rows are added through the WPF dispatcher because this code may resume after
					// the await on a non-UI thread.
					Application.Current.Dispatcher.Invoke(() => { PrerequisitesList.Add(new PrerequisitesModel { Details = prerequisiteItem.Information, Prerequisite = prerequisiteItem.Name, Status = status, StatusColor = fontColor }); });
				}

				var allowInstallWithShowStopper = ConfigurationManager.AppSettings["AllowInstallationWithShowStoppers"];

				if (showStopper)
				{
					// An absent, blank or "false" (any case) setting blocks installation. Any
					// other value, such as "true", lets installation go ahead despite show
					// stoppers.
					if (string.IsNullOrWhiteSpace(allowInstallWithShowStopper) || allowInstallWithShowStopper.ToLower() == "false")
					{
						ShowStopperVisibility = Visibility.Visible;
						ShowStopperText = "Please fix the show stopper issues before proceeding with the installation";
						Enabled = false;
						throw new Exception("Please fix the show stopper issues before proceeding with the installation");
					}
				}

				Enabled = true;
			}
			catch (Exception exception)
			{
				_logger.Error($"Error: {exception}. Inner Exception: {exception.InnerException?.Message}.");
				ShowStopperVisibility = Visibility.Visible;
				ShowStopperText = exception.Message;

				// The setting is read again here, so any exception, including the show-stopper one
				// thrown above, leaves the page disabled unless the setting allows it.
				var allowInstallWithShowStopper = ConfigurationManager.AppSettings[
					"AllowInstallationWithShowStoppers"];

				if (string.IsNullOrWhiteSpace(allowInstallWithShowStopper) || allowInstallWithShowStopper.ToLower() == "false")
				{
					Enabled = false;
					// The exception is rethrown with only the message, so RunCheckAsync shows that
					// message and keeps Enabled false.
					throw new Exception(exception.Message);
				}

				Enabled = true;
				// When the setting allows installation, the error banner is hidden and
				// installation can go ahead even though the check failed.
				ShowStopperVisibility = Visibility.Collapsed;
			}
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private async Task RunCheckAsync()
		{
			// The errors flag tells the finally block whether to clear the banner or to leave it
			// visible and keep the page disabled.
			var errors = false;

			Processing = true;
			try
			{
				await DisplayPrerequisiteInformation();
			}
			catch (Exception ex)
			{
				ShowStopperVisibility = Visibility.Visible;
				ShowStopperText = ex.Message;
				errors = true;
			}
			finally
			{
				Processing = false;
				if (!errors)
				{
					ShowStopperVisibility = Visibility.Collapsed;
					ShowStopperText = string.Empty;
				}
				else
				{
					Enabled = false;
				}
			}
		}
	}
}
