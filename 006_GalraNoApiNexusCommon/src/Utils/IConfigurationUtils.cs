/*
 * Contract behind ConfigurationUtils: one call that turns a connection string into a
 * DatabaseConnectionComponents, which the caller may dispose.
 */
namespace GalraNo.Api.Nexus.Common.Utils
{
    public interface IConfigurationUtils
    {
        DatabaseConnectionComponents GetDatabaseConnectionComponents(string connectionString);
    }
}
