using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Service account page; Back is async here, unlike on the other pages.
    /// </summary>
    public interface IServiceAccountConfigurationViewModel : INotifyPropertyChanged
    {
        public bool Processing { get; set; }
        public bool FieldsEnabled { get; set; }
        public Visibility CapsLockVisibility { get; set; }
        public Visibility SkipButtonVisibility { get; set; }
        /// <summary>
        /// Both take the page's PasswordBox as parameter: one reads the typed password, the other
        /// fills the box with the stored one.
        /// </summary>
        public ICommand SecurePasswordCommand { get; }
        public ICommand LoadPasswordCommand { get; }
        public Task NextPage();
        public Task SkipPage();
        public Task Back();
    }
}
