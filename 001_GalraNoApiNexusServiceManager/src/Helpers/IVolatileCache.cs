/*
 * Declares a named cache that stores and reads values by object key with typed access.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Helpers
{
    public interface IVolatileCache
    {
        string InstanceName { get; set; }

        T Get<T>(object key);

        void Set<T>(object key, T value);
    }
}
