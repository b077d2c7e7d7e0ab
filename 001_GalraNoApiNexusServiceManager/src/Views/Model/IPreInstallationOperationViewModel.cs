/*
 * Loads the pre-installation page, with a flag for patient API access; unlike the others, it has
 * no change notification.
 */
using System.Threading.Tasks;
namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IPreInstallationOperationViewModel
    {
        Task LoadPage(bool configurePatientApiAccess);
    }
}
