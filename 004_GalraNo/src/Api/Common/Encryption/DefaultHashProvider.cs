/*
 * Wraps .NET hash and HMAC primitives behind IHashProvider, taking UTF-8 strings or raw bytes and
 * returning raw digests, hex or Base64. The single-argument HmacHash overloads use a fixed key
 * built once per instance. HmacHash(byte[], byte[]) and HmacSha256 take the caller's key instead,
 * in opposite argument order. Every algorithm object is created and disposed within its call, so
 * the class holds no mutable state.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using GalraNo.Api.Common.Encryption;

namespace GalraNo.Api.Common.Encryption
{
	public class DefaultHashProvider : IHashProvider
	{
		/// <summary>
		/// This is the key for both single-argument HmacHash overloads, and changing it changes
		/// every digest they produce.
		/// </summary>
		private readonly byte[] _key = Encoding.UTF8.GetBytes("<hmac-key-placeholder>");

		public byte[] HmacHash(string data)
		{
			return HmacHash(Encoding.UTF8.GetBytes(data));
		}
		public byte[] HmacHash(byte[] data)
		{
			using (var hmac = new HMACSHA256(_key))
			{
				return hmac.ComputeHash(data);
			}
		}

		public string Md5(string value)
		{
			var valueBytes = Encoding.UTF8.GetBytes(value);
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(valueBytes);
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hash.Length; i++)
				{
					// Uses lowercase hex, unlike ToHex, so MD5 yields 32 lowercase characters
					// while Hash yields 64 uppercase ones.
					sb.Append(hash[i].ToString("x2"));
				}

				return sb.ToString();
			}
		}

		public string Hash(string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			return HashBytesToHex(bytes);
		}

		public string HashBytesToHex(byte[] bytes)
		{
			using (var sha256 = new SHA256Managed())
			{
				return sha256.ComputeHash(bytes).ToHex();
			}
		}

		public string HashBytesToBase64(byte[] bytes)
		{
			using (var sha256 = new SHA256Managed())
			{
				return Convert.ToBase64String(sha256.ComputeHash(bytes));
			}
		}

		public string HmacHash(byte[] value, byte[] key)
		{
			using (var hmac = new HMACSHA256(key))
			{
				return hmac.ComputeHash(value).ToHex();
			}
		}

		public string Sha1(string value)
		{
			byte[] valueBytes = Encoding.UTF8.GetBytes(value);
			using (var provider = SHA1.Create())
			{
				byte[] hash = provider.ComputeHash(valueBytes);
				StringBuilder sb = new StringBuilder();
				foreach (byte b in hash)
				{
					sb.Append(b.ToString("X"));
				}

				return sb.ToString();
			}
		}

		public byte[] Sha1(byte[] message)
		{
			using (var provider = SHA1.Create())
			{
				return provider.ComputeHash(message);
			}
		}

		public byte[] HmacSha256(byte[] key, byte[] message)
		{
			using (var hmac = new HMACSHA256(key))
			{
				return hmac.ComputeHash(message);
			}
		}
	}
}
