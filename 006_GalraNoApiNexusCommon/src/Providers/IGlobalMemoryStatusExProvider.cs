/*
 * Returns a MemoryStatusEx, the structure NativeMethods.GlobalMemoryStatusEx fills with system
 * memory figures.
 */
using GalraNo.Api.Nexus.Common.WindowsMethods;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IGlobalMemoryStatusExProvider
    {
        MemoryStatusEx GetMemoryStatusEx();
    }
}
