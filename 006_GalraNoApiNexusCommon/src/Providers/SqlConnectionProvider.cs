/*
 * Wraps one SqlConnection for opening, closing, command creation and disposal. After Dispose the
 * field is null: OpenAsync then returns null instead of a Task, and CreateCommand wraps a null
 * command.
 */
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class SqlConnectionProvider : ISqlConnectionProvider
    {
        private SqlConnection _sqlConnection;

        public SqlConnectionProvider(SqlConnection sqlConnection)
        {
            _sqlConnection = sqlConnection;
        }

        public Task OpenAsync()
        {
            return _sqlConnection?.OpenAsync();
        }

        public ISqlCommandProvider CreateCommand()
        {
            return new SqlCommandProvider(_sqlConnection?.CreateCommand())
;        }

        public void Dispose()
        {
            _sqlConnection?.Dispose();
            // Clearing the field turns a second Dispose, or a later Close, into a no-op.
            _sqlConnection = null;
        }

        public void Close()
        {
            _sqlConnection?.Close();
        }
    }
}
