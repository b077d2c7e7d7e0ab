using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Dialog for picking the database behind one DSN.
    /// </summary>
    public interface IDSNDatabaseViewModel : INotifyPropertyChanged
    {
        public bool Processing { get; }
        public IApiDatabase DbInfo { get; set; }
        public string DSN { get; set; }
        public ObservableCollection<string> DatabaseComboBox { get; set; }
        public Visibility CapsLockVisibility { get; set; }
        /// <summary>
        /// Both take the dialog's PasswordBox as parameter: one reads the typed password, the other
        /// fills the box with DbInfo's password.
        /// </summary>
        public ICommand SecurePasswordCommand { get; }
        public ICommand LoadPasswordCommand { get; }
        public DelegateCommand SelectedItemChangedCommand { get; }
        /// <summary>
        /// Call before showing the dialog so the database list is filled.
        /// </summary>
        public void Initialize();
        public void SaveButton_Click();
    }
}
