/*
 * View model for prerequisite checks: RunCheck fills PrerequisitesList, Enabled gates moving on,
 * and Next advances.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

#nullable enable

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IPrerequisitesViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<PrerequisitesModel> PrerequisitesList { get; set; }
        public bool Processing { get; set; }
        public bool Enabled { get; set; }
        public Task RunCheck();
        public Task Next();
    }
}
