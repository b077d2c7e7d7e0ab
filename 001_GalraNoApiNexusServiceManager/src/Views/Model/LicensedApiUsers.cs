/*
 * View model that lists licensed API users. Initialize reads a gcn, passes its site id and the gcn
 * to the service user manager, then replaces the list with the licensed users from the database
 * and sorts it by first name. Assigning the list raises PropertyChanged so bound views pick up the
 * new collection. Sorting works on the WPF default view of whichever collection is current, so it
 * must run after the list is assigned.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using log4net;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Views;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class LicensedApiUsers : ILicensedApiUsers, INotifyPropertyChanged, IViewModelInitializer<string>
    {
        private readonly IDatabaseEngine _databaseEngine;
        private readonly IServiceUserManager _serviceUserManager;
        private ObservableCollection<ApiUsers> _licensedApiUsersList;
        readonly INavigationProvider _navigationProvider;
        public LicensedApiUsers(IDatabaseEngine databaseEngine, IServiceUserManager serviceUserManager, INavigationProvider navigationProvider)
        {
            _databaseEngine = databaseEngine;
            _serviceUserManager = serviceUserManager;
            _navigationProvider = navigationProvider;
        }
        public ObservableCollection<ApiUsers> LicensedApiUsersList
        {
            get { return _licensedApiUsersList; }
            set
            {
                _licensedApiUsersList = value;
                OnPropertyChanged("LicensedApiUsersList");
            }
        }
        /// <summary>
        /// Sorts the default collection view, not the collection itself. Clearing first leaves one
        /// sort key at a time; sortBy is a property name on ApiUsers, such as "FirstName".
        /// </summary>
        public void SortListView(string sortBy, ListSortDirection direction)
        {
            var dataView = CollectionViewSource.GetDefaultView(LicensedApiUsersList);
            dataView.SortDescriptions.Clear();
            var sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }
        public void Initialize(params string[] data)
        {
            // Brings the service users up to date (mismatched login ids are repaired and lose their
            // licence) before the licensed users are listed.
            var gcn = _databaseEngine.GetGcn();
            _serviceUserManager.GetServiceUsers(_databaseEngine.GetSiteId(gcn), gcn);
            // Each call creates a new collection, and each collection has its own default view, so
            // a sort applied earlier does not carry over to it.
            LicensedApiUsersList = new ObservableCollection<ApiUsers>(_databaseEngine.GetLicensedApiUsers());
            SortListView("FirstName", ListSortDirection.Ascending);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Back()
        {
            _navigationProvider.Load<Operation>();
        }
    }
}
