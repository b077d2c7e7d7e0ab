/*
 * Encrypts and decrypts strings and objects with AES, deriving the key and IV on each call from a
 * password through Rfc2898DeriveBytes and the fixed Salt. Strings go as UTF-8 bytes, then AES,
 * then Base64, then ToHex, and Decrypt reverses these steps. Objects go through ToByteArray and
 * FromByteArray instead of text.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalraNo.Api.Common.Encryption
{
	public class AesEncryptionProvider : EncryptionProviderBase, IAesEncryptionProvider
	{
		private static readonly byte[] Salt =
		{
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
		};

		public string Encrypt(string data)
		{
			var bytes = Encoding.UTF8.GetBytes(data);
			var base64 = System.Convert.ToBase64String(EncryptInternal(bytes, Xor(_pk)));
			return Encoding.UTF8.GetBytes(base64).ToHex();
		}

		public string Decrypt(string data)
		{
			return Decrypt(data, Xor(_pk), Encoding.UTF8);
		}

		public string Decrypt(string data, string password, Encoding encoding)
		{
			var bytes = System.Convert.FromBase64String(data.FromHex());
			var decryptedBytes = DecryptInternal(bytes, password);
			return encoding.GetString(decryptedBytes);
		}

		public byte[] Encrypt(object data)
		{
			var bytes = data.ToByteArray();
			return EncryptInternal(bytes, Xor(_pk));
		}

		public object Decrypt(byte[] data)
		{
			var decryptedBytes = DecryptInternal(data, Xor(_pk));
			return decryptedBytes.FromByteArray();
		}

		private byte[] EncryptInternal(byte[] data, string password)
		{
			// Key and IV are read as consecutive bytes from one derivation, so both methods must
			// ask for 32 and then 16 bytes in this order to get the same pair; a 32-byte key
			// selects AES-256.
			using (var rijndael = new Rfc2898DeriveBytes(password, Salt))
			using (var aes = Aes.Create())
			{
				if (aes == null)
				{
					return null;
				}
				aes.Key = rijndael.GetBytes(32);
				aes.IV = rijndael.GetBytes(16);
				using (var stream = new MemoryStream())
				{
					using (var encrypt = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						encrypt.Write(data, 0, data.Length);
						// Closing the CryptoStream flushes the final padded block into the
						// MemoryStream, and ToArray still works after that stream is closed.
						encrypt.Close();
					}
					stream.Close();
					return stream.ToArray();
				}
			}
		}

		private byte[] DecryptInternal(byte[] data, string password)
		{
			using (var rijndael = new Rfc2898DeriveBytes(password, Salt))
			using (var aes = Aes.Create())
			{
				if (aes == null)
				{
					return null;
				}
				aes.Key = rijndael.GetBytes(32);
				aes.IV = rijndael.GetBytes(16);
				using (var stream = new MemoryStream())
				{
					using (var encrypt = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Write))
					{
						encrypt.Write(data, 0, data.Length);
						// Close checks the padding of the last block, so altered data or a wrong
						// password can throw a CryptographicException here.
						encrypt.Close();
					}
					stream.Close();
					return stream.ToArray();
				}
			}
		}
	}
}
