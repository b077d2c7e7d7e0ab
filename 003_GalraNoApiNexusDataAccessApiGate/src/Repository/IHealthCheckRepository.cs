/*
 * Checks a database connection chosen by name and reports the result as a bool.
 */
namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public interface IHealthCheckRepository
    {
        bool CheckDatabaseConnection(string connectionName);
    }
}
