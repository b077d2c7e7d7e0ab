/*
 * Represents one service card: its identity, install state, progress, version, log folder and
 * local URI, each raising PropertyChanged for binding. Two commands built in the constructor open
 * the log folder or the service URI with the shell, and CanViewLogs and CanViewUri decide when
 * they are enabled. Setting IsInstalled also refreshes the can-execute state of ViewLogsCommand.
 * Setting IsInstalling also announces ProgressVisibility, which is derived from it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Properties;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class ApiServiceStatus: INotifyPropertyChanged
    {
        private double _installProgress;
        private bool _isInstalled;
        private bool _isInstalling;
        private string _logFileLocation;
        private readonly ILogger _logger;
        private string _serviceDescription;
        private string _serviceName;
        private ServiceType _serviceType;
        private string _status;
        private string _version;
        private string _serviceUri;

        /// <summary>
        /// Both commands just call the public methods below, so using a command and calling the
        /// method directly behave the same.
        /// </summary>
        public ApiServiceStatus(ILogger logger)
        {
            _logger = logger;
            ViewLogsCommand = new DelegateCommand(a =>
            {
                ViewLogs();
            }, p =>
            {
                return CanViewLogs();
            });
            ViewUriCommand = new DelegateCommand(a =>
            {
                ViewUri();
            }, p =>
            {
                return CanViewUri();
            });
        }

        public ServiceType ServiceType
        {
            get => _serviceType;
            set
            {
                _serviceType = value;
                OnPropertyChanged();
            }
        }

        public string ServiceDescription
        {
            get => _serviceDescription;
            set
            {
                _serviceDescription = value;
                OnPropertyChanged();
            }
        }

        public string ServiceName
        {
            get => _serviceName;
            set
            {
                _serviceName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter casts ViewLogsCommand to DelegateCommand, so the command must stay a
        /// DelegateCommand if it is replaced through its public setter. A null command is skipped
        /// by the null-conditional call.
        /// </summary>
        public bool IsInstalled
        {
            get => _isInstalled;
            set
            {
                _isInstalled = value;
                OnPropertyChanged();
                ((DelegateCommand) ViewLogsCommand)?.RaiseCanExecuteChanged();
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged();
            }
        }

        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged();
            }
        }

        public string LogFileLocation
        {
            get => _logFileLocation;
            set
            {
                _logFileLocation = value;
                OnPropertyChanged();
            }
        }

        public string ServiceUri
        {
            get => _serviceUri;
            set {
                _serviceUri = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ProgressVisibility has no setter of its own, so this setter raises its notification too.
        /// Without it, the progress bar would not show or hide when installing starts or ends.
        /// </summary>
        public bool IsInstalling
        {
            get => _isInstalling;
            set
            {
                _isInstalling = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ProgressVisibility));
            }
        }

        public double InstallProgress
        {
            get => _installProgress;
            set
            {
                _installProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visible while installing, Collapsed otherwise.
        /// </summary>
        public Visibility ProgressVisibility => BoolToVisibility(IsInstalling);

        public ICommand ViewLogsCommand { get; set; }
        public ICommand ViewUriCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Opens the folder only if it exists. A null or missing path is logged as an error rather
        /// than thrown, because Directory.Exists returns false for null.
        /// </summary>
        public void ViewLogs()
        {
            if (Directory.Exists(_logFileLocation))
            {
                _logger.Debug($"Opening {_serviceName} Logs Folder ({_logFileLocation})");
                var startInfo = new ProcessStartInfo { UseShellExecute = true, FileName = _logFileLocation };
                Process.Start(startInfo);
            }
            else
			{
                _logger.Error("Service log path (" + _logFileLocation + ") does not exist.");
			}
        }
        /// <summary>
        /// A blank or null URI is logged as an error. Otherwise the URI is handed to the shell,
        /// which opens it in the default handler.
        /// </summary>
        public void ViewUri()
        {
            if (!string.IsNullOrWhiteSpace(ServiceUri))
            {
                var startInfo = new ProcessStartInfo { UseShellExecute = true, FileName = ServiceUri };
                Process.Start(startInfo);
            }
            else
            {
                _logger.Error("Could not determine service uri.");
            }
        }

        /// <summary>
        /// Logs count as viewable once the service is installed. Whether the folder exists is
        /// checked only when ViewLogs runs.
        /// </summary>
        public bool CanViewLogs()
        {
            return _isInstalled;
        }

        /// <summary>
        /// Enabled only when GetServiceStatus found a port and built a localhost URI.
        /// </summary>
        public bool CanViewUri()
        {
            return !string.IsNullOrWhiteSpace(_serviceUri);
        }

        private Visibility BoolToVisibility(bool booleanValue)
        {
            if (!booleanValue)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }
}
