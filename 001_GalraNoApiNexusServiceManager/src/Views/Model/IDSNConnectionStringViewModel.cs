/*
 * View model for the list of DSN entries and their connection strings, edited, added or removed by
 * DSN name.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Model;

#nullable enable

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IDSNConnectionStringViewModel : INotifyPropertyChanged
    {
        public bool Processing { get; }

        public ObservableCollection<DSNDetail> DSNDetails { get; set; }
        public Visibility CapsLockVisibility { get; set; }
        public Task NextPage();
        public void Back();

        public void SkipPage();
        /// <summary>
        /// Receives both the DSN and its current connection string, so the editor can start from
        /// the existing value.
        /// </summary>
        public Task EditButton_Click(string dsn, string connectionString);
        /// <summary>
        /// dsn is nullable here, unlike in Edit and Delete, so Add can run with no DSN given.
        /// </summary>
        public Task AddButton_Click(string? dsn);
        /// <summary>
        /// Synchronous, unlike Edit and Add, and keyed only by the DSN name.
        /// </summary>
        public void DeleteButton_Click(string dsn);
    }
}
