/*
 * View model for licensing. Validate is async and returns a string, while ValidateLicense checks
 * the given key synchronously and returns a bool.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface ILicensingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Uses the ServiceManager.Model LicenseDetail, not the Data.Model one in the installer
        /// repository.
        /// </summary>
        ObservableCollection<LicenseDetail> LicenseDetails { get; }
        string LicenseKey { get; set; }
        bool Processing { get; set; }
        bool Enabled { get; set; }
        bool BackButtonEnabled { get; set; }
        void NextPage();
        Task<string> Validate();
        bool ValidateLicense(string licenseKey);
        void Back();
    }
}
