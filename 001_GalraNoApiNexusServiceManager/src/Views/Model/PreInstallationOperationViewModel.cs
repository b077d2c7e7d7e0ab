/*
 * Records the user's choice on the shared INewEnvironment, then loads the Gcn page while
 * Processing is true, raising PropertyChanged on each change. Processing is reset in finally, even
 * when loading throws.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Views.View;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// First choice for a new environment: install the services, or install them and then
    /// configure patient API access (read by the install provider when installation ends).
    /// </summary>
    public class PreInstallationOperationViewModel : IPreInstallationOperationViewModel, INotifyPropertyChanged
    {
        private readonly INavigationProvider _navigation;
        private readonly INewEnvironment _newEnvironment;
        private bool _processing;

        public PreInstallationOperationViewModel(INavigationProvider navigationProvider, INewEnvironment newEnvironment)
        {
            _navigation = navigationProvider;
            _newEnvironment = newEnvironment;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Processing)));
            }
        }

        public async Task LoadPage(bool configurePatientApiAccess)
        {
            // The flag is set before navigation starts, so it is already in place when the loaded
            // page or a later step reads it.
            _newEnvironment.ConfigurePatientApiAccess = configurePatientApiAccess;
            Processing = true;
            try
            {
                // Load runs on a thread-pool thread here, not through the dispatcher as it does in
                // OperationViewModel.LoadView.
                await Task.Run(() => _navigation.Load<Gcn>());
            }
            finally
            {
                Processing = false;
            }
        }
    }
}
