/*
 * Loads the file at a path as an object of type T.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    public interface IYamlProvider
    {
        T Load<T>(string path);
    }
}
