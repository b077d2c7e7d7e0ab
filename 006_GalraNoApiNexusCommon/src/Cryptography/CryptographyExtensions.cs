/*
 * Extension helpers used by the encryption providers: bytes to uppercase hex, hex back to UTF-8
 * text, and BinaryFormatter round trips between objects and byte arrays, where null maps to null.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public static class CryptographyExtensions
    {
        public static string ToHex(this byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var ele in bytes)
            {
                // X2 pads each byte to two uppercase digits, so 0x0A gives "0A" and the result is
                // always twice as long as the byte count.
                sb.Append(ele.ToString("X2"));
            }
            return sb.ToString();
        }

        public static byte[] ToByteArray(this object value)
        {
            if (value == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static object FromByteArray(this byte[] value)
        {
            if (value == null)
            {
                return null;
            }

            using (var stream = new MemoryStream(value))
            {
                var bf = new BinaryFormatter();
                return bf.Deserialize(stream);
            }
        }

        public static string FromHex(this string hexString)
        {
            // Reads the text as digit pairs; an odd trailing digit is ignored and a pair that is
            // not hex throws FormatException.
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            // Returns the decoded bytes as UTF-8 text rather than as bytes, so this inverts ToHex
            // only when the hex-encoded bytes were UTF-8 text.
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
