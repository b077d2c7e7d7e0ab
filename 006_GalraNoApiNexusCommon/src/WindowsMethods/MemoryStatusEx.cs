/*
 * Managed layout of the native MEMORYSTATUSEX structure; its field order and types must match the
 * native structure for GlobalMemoryStatusEx to fill it.
 */
using System.Runtime.InteropServices;

namespace GalraNo.Api.Nexus.Common.WindowsMethods
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MemoryStatusEx
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;

        public MemoryStatusEx()
        {
            // The native call needs dwLength set first. With two uint fields of four bytes and
            // seven ulong fields of eight bytes, Marshal.SizeOf gives 64.
            dwLength = (uint)Marshal.SizeOf(this);
        }
    }
}
