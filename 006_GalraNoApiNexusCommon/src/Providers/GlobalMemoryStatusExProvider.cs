/*
 * Fills a MemoryStatusEx through the native GlobalMemoryStatusEx call and returns it, or returns
 * null when the call reports failure.
 */
using GalraNo.Api.Nexus.Common.WindowsMethods;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class GlobalMemoryStatusExProvider : IGlobalMemoryStatusExProvider
    {
        public MemoryStatusEx GetMemoryStatusEx()
        {
            MemoryStatusEx memoryStatusEx = new MemoryStatusEx();
            var success = NativeMethods.GlobalMemoryStatusEx(memoryStatusEx);
            return success ? memoryStatusEx : null;
        }
    }
}
