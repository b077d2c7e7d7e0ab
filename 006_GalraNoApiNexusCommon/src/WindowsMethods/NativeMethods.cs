/*
 * Declares kernel32's GlobalMemoryStatusEx; the buffer is marshalled In and Out so the call fills
 * it, and SetLastError keeps the error code.
 */
using System.Runtime.InteropServices;

namespace GalraNo.Api.Nexus.Common.WindowsMethods
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GlobalMemoryStatusEx([In, Out] MemoryStatusEx lpBuffer);
    }
}
