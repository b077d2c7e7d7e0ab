/*
 * View model for entering the GCN as a string, with an async NextPage.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IGcnViewModel : INotifyPropertyChanged
    {
        public string Gcn { get; set; }
        public bool Processing { get; set; }
        public Task NextPage();
        public void Back();
    }
}
