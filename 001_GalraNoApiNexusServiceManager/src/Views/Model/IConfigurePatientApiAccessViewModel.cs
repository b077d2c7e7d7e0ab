/*
 * View model for patient API access: Validate and Update are async, and the three Enabled flags
 * gate their buttons.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IConfigurePatientApiAccessViewModel: INotifyPropertyChanged
    {
        string ProgressStatus { get; set; }
        bool ValidateEnabled { get; set; }
        bool UpdateEnabled { get; set; }
        bool BackEnabled { get; set; }
        Task Validate();
        Task Update();
        /// <summary>
        /// Takes WPF routed click arguments, so the view can forward a button click to it directly.
        /// </summary>
        void ButtonBase_OnClick(object sender, RoutedEventArgs routedEventArgs);
        void Back();
    }
}
