using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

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
        public Task NextPage();
        public Task SkipPage();
        public Task Back();
    }
}
