/*
 * Creates a provider-independent DbConnection from a connection string.
 */
using System.Data.Common;

namespace GalraNo.Api.Nexus.Common.Factories.ConnectionFactories
{
  public interface IDbConnectionFactory
  {
    DbConnection Create(string connectionString);
  }
}
