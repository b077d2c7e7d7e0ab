/*
 * View model for choosing an environment. It lists installed environments in an observable
 * collection, shows a no-environments message when the list is empty, and can add a new one or
 * load one by instance name.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Commands;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IEnvironmentViewModel : INotifyPropertyChanged
    {
        string InstanceName { get; set; }
        void LoadInstalledEnvironments();
        ObservableCollection<EnvironmentInfo> Installed { get; }
        Visibility Visibility { get; set; }
        Visibility NoInstalledEnvironmentsVisibility { get; set; }
        string NoInstalledEnvironments { get; set; }
        bool Processing { get; set; }
        void AddNewEnvironment();
        void LoadInstance(string instanceName);
        /// <summary>
        /// Queues a message for the snackbar instead of showing it at once.
        /// </summary>
        void EnqueueSnackBarMessage(string message);
        void Back();
        /// <summary>
        /// Saves the drive picked in InstallationDrive as the installation directory.
        /// </summary>
        DelegateCommand InstallationDriveChangedCommand { get; }
    }
}
