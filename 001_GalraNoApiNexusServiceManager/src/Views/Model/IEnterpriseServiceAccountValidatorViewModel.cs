/*
 * View model that validates the enterprise service account asynchronously and lets the user open
 * the logs.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IEnterpriseServiceAccountValidatorViewModel : INotifyPropertyChanged
    {
        Task Validate();
        void BrowseLogs();
        bool Processing { get; set; }
        void Back();
    }
}
