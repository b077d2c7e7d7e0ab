/*
 * Main window view model. View is an untyped object, and SetUpEnvironment returns the environment
 * name as a string.
 */
using System.ComponentModel;
using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IMainWindowViewModel : INotifyPropertyChanged
    {
        public object View { get; }
        public string SelectedEnvironment { get; set; }
        public string SetUpEnvironment();
        public Visibility ProfessionalModeVisibility { get; set; }
        public void DisableProfessionalMode();
    }
}
