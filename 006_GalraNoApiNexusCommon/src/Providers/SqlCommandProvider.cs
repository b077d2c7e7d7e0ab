/*
 * Wraps and owns a SqlCommand. After Dispose, or if built with null, CommandText reads null and
 * assignments to it are ignored. In that state ExecuteScalarAsync returns a null task, which
 * throws NullReferenceException when awaited.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class SqlCommandProvider : ISqlCommandProvider, IDisposable
    {
        private SqlCommand _sqlCommand;

        public SqlCommandProvider(SqlCommand sqlCommand)
        {
            _sqlCommand = sqlCommand;
        }

        public string CommandText
        {
            get => _sqlCommand?.CommandText;
            set
            {
                if (_sqlCommand != null)
                {
                    _sqlCommand.CommandText = value;
                }
            }
        }

        public void Dispose()
        {
            // Nulling the field makes a second Dispose harmless.
            _sqlCommand?.Dispose();
            _sqlCommand = null;
        }

        public Task<object> ExecuteScalarAsync()
        {
            return _sqlCommand?.ExecuteScalarAsync();
        }
    }
}
