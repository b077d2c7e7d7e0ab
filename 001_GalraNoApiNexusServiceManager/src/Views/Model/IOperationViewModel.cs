/*
 * View model that runs service management and loads a page type by generic parameter.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IOperationViewModel : INotifyPropertyChanged
    {
        bool Processing { get; set; }
        Task ManageApiServices();
        /// <summary>
        /// T must be a class implementing IPage, so only page types can be loaded.
        /// </summary>
        Task LoadView<T>() where T : class, IPage;
    }
}
