using System.Text;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// The standard CRC-32 (IEEE 802.3) of a string's UTF-8 bytes.
    /// </summary>
    public static class CRC32
    {
        public static uint GetChecksum(string value)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(Encoding.UTF8.GetBytes(value));
        }
    }
}
