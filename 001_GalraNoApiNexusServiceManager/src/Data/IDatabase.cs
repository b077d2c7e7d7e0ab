using System;
using System.Security;
using Microsoft.Data.SqlClient;

namespace GalraNo.Api.Nexus.Common.DataAccess
{
    public interface IDatabase
    {
        /// <summary>
        /// Returns an open connection authenticated with a SQL login; the caller disposes it.
        /// configure may change the connection string before the connection opens.
        /// </summary>
        SqlConnection OpenConnection(string serverName, string userName, SecureString password, string database = null,
            Action<SqlConnectionStringBuilder> configure = null);
    }
}
