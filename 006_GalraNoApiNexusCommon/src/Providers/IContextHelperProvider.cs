/*
 * Creates a SQL connection wrapper from a key; the wrapper is IDisposable, so the caller disposes
 * it.
 */
namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IContextHelperProvider
    {
        ISqlConnectionProvider CreateSqlConnection(string key);
    }
}
