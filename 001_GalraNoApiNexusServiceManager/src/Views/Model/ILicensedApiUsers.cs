/*
 * Declares a view model that raises property-change notifications, sorts its list view by key and
 * direction, and offers Back.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface ILicensedApiUsers : INotifyPropertyChanged
    {
        void SortListView(string sortBy, ListSortDirection direction);

        void Back();
    }
}
