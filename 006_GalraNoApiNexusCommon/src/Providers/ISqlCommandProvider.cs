/*
 * A disposable SQL command: set CommandText, then run it for a single scalar result.
 */
using System;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface ISqlCommandProvider : IDisposable
    {
        string CommandText { get; set; }
        Task<object> ExecuteScalarAsync();
    }
}
