/*
 * One-call setup for a view model; T is contravariant, and params allows zero or more values.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IViewModelInitializer<in T>
    {
        public void Initialize(params T[] data);
    }
}
