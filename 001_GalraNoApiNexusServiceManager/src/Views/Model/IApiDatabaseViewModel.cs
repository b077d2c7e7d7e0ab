using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Processing is read-only here, so the view model alone controls busy state.
    /// </summary>
    public interface IApiDatabaseViewModel : INotifyPropertyChanged
    {
        public bool Processing { get; }
        public IApiDatabase DbInfo { get; }
        public ObservableCollection<string> DatabaseComboBox { get; set; }
        public Visibility CapsLockVisibility { get; set; }
        /// <summary>
        /// Both take the page's PasswordBox as parameter: one reads the typed password, the other
        /// fills the box with the remembered one.
        /// </summary>
        public ICommand SecurePasswordCommand { get; }
        public ICommand LoadPasswordCommand { get; }
        public DelegateCommand SelectedItemChangedCommand { get; }
        /// <summary>
        /// Async, so callers should await it before relying on the environment type.
        /// </summary>
        Task DisplayEnvironmentType();
        Task NextPage();
        void Back();
    }
}
