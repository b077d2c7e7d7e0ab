/*
 * View model for the installed-services status page. OnProgressChanged has the sender and argument
 * shape of an event handler, so it can subscribe to progress reports while UninstallServices runs.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IApiParentNodeStatusViewModel : INotifyPropertyChanged
    {
        void OnProgressChanged(object sender, ProgressReporting e);
        Visibility IsInstalledVisibility { get; set; }
        bool Enabled { get; set; }
        void BrowseLogs();
        Task UninstallServices();
        void Back();
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string DatabaseVersion { get; set; }
    }
}
