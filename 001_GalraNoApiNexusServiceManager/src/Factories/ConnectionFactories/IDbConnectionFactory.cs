/*
 * Returns a DbConnection for the given connection string.
 */
using System.Data.Common;

namespace GalraNo.Api.Nexus.ServiceManager.Factories.ConnectionFactories
{
    public interface IDbConnectionFactory
    {
        DbConnection OpenConnection(string connectionString);
    }
}
