/*
 * Lists services, each as its own disposable controller wrapper.
 */
namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IServiceControllersProvider
    {
        IServiceControllerProvider[] GetServices();
    }
}
