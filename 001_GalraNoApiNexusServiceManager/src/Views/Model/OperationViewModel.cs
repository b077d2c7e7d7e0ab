using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Menu for an installed environment. Pages are loaded through the dispatcher, because some
    /// (ConfigurePatientApiAccess) build controls while they initialize.
    /// </summary>
    public class OperationViewModel : IOperationViewModel
    {
        private readonly INavigationProvider _navigation;
        private readonly INewEnvironment _newEnvironment;
        private bool _processing;

        public OperationViewModel(INavigationProvider navigationProvider, INewEnvironment newEnvironment)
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

        /// <summary>
        /// Goes through the service pages; a later installation then returns to the environment
        /// list rather than to patient API access.
        /// </summary>
        public async Task ManageApiServices()
        {
            _newEnvironment.ConfigurePatientApiAccess = false;
            await LoadView<ServiceAccountConfiguration>();
        }

        public async Task LoadView<T>() where T : class, IPage
        {
            Processing = true;
            try
            {
                await Task.Run(() => Application.Current.Dispatcher.Invoke(() => _navigation.Load<T>()));
            }
            finally
            {
                Processing = false;
            }
        }
    }
}
