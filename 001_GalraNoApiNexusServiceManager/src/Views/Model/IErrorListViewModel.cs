/*
 * View model that shows installer errors as a list, with a command to open the logs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using GalraNo.Api.Nexus.Common.Errors;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IErrorListViewModel : INotifyPropertyChanged
    {
        List<InstallerError> ErrorList { get; }
        void Back();
        ICommand ViewLogsCommand { get; }
    }
}
