/*
 * A disposable SQL connection: open it asynchronously, create commands from it, then close it.
 */
using System;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface ISqlConnectionProvider : IDisposable
    {
        Task OpenAsync();
        ISqlCommandProvider CreateCommand();
        void Close();
    }
}
