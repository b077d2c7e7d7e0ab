/*
 * Converts bytes to uppercase hex and hex back to UTF-8 text, and round-trips objects through
 * BinaryFormatter, where null maps to null in both directions.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;

namespace GalraNo.Api.Common.Encryption
{
	public static class CryptographyExtensions
	{
		public static string ToHex(this byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
			{
				// Two uppercase digits per byte, so {0x0A, 0xFF} gives "0AFF".
				sb.Append(b.ToString("X2"));
			}

			return sb.ToString();
		}

		public static byte[]? ToByteArray(this object value)
		{
			if (value == null)
				return null;

			using var ms = new MemoryStream();
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(ms, value);
			return  ms.ToArray();
		}

		public static object? FromByteArray(this byte[]? value)
		{
			if (value == null)
				return null;

			using var ms = new MemoryStream(value);
			BinaryFormatter bf = new BinaryFormatter();
			return bf.Deserialize(ms);
		}

		public static string FromHex(this string hexString)
		{
			// Integer division drops a trailing odd digit. Each pair is parsed as a byte and the
			// bytes are read as UTF-8, so "4869" yields "Hi" rather than the raw bytes.
			byte[] bytes = new byte[hexString.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
			}
			return Encoding.UTF8.GetString(bytes);
		}
	}
}
