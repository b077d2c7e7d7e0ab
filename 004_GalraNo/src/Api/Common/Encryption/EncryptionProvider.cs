/*
 * Provides AES encryption and decryption of bytes, strings and SecureStrings under one of two
 * built-in passwords, plus license-key decryption through a shared NGBlowFish instance. The
 * passwords are kept XOR-masked in the base class and are unmasked by Xor on every use. Encrypting
 * runs bytes through PBKDF2 (Rfc2898DeriveBytes) to get the key and IV, then AES, then Base64.
 * Decrypting reverses those steps and can then decode text, using UTF-8 by default. Data encrypted
 * with the user key only decrypts with the user key, and the same holds for the password key.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using GalraNo.Api.Common.Encryption;

namespace GalraNo.Api.Common.Encryption
{
	public abstract class EncryptionProviderBase
	{
		protected static readonly string _pk = "Ã×ÜÊÆÅØ\u0089ÚÅÝÄÌÛ";
		protected static readonly string _uk = "×ÄÜÓßÅÎ\u0092ÜÅ×ÄÊ";

		/// <summary>
		/// Masks or unmasks a string by XORing each ISO-8859-1 byte with the complement of the
		/// matching byte of a repeating 16-byte pad, so applying it twice returns the input.
		/// ISO-8859-1 keeps one byte per character, which keeps the loop over input.Length in step
		/// with the byte array.
		/// </summary>
		protected static string Xor(string input)
		{
			Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
			byte[] encodedInput = encoding.GetBytes(input);
			var y = encoding.GetBytes("invalid pointer\0");
			for (int i = 0; i < input.Length; i++)
				encodedInput[i] ^= (byte)~y[i % y.Length];

			return encoding.GetString(encodedInput);
		}
	}
}

namespace GalraNo.Api.Common.Encryption
{
	public class EncryptionProvider : EncryptionProviderBase, IEncryptionProvider
	{
		private readonly Encoding _defaultEncoding = Encoding.UTF8;
		private static readonly string _lk = "ØÖ¸¬\u00A0¿³õ";
		private static readonly object m_PadLock = new object();
		/// <summary>
		/// One instance is shared by all callers, and m_PadLock serializes access to it.
		/// </summary>
		private static readonly NGBlowFish m_Blowfish = new NGBlowFish();

		public string DecryptLicenseKey(string encryptedLicense)
		{
			lock (m_PadLock)
			{
				// The Blowfish key is the unmasked _lk, recomputed under the lock on every call.
				return m_Blowfish.DecryptStringUnsafe(encryptedLicense, Xor(_lk));
			}
		}



		public string EncryptWithUserKey(string data, Encoding encoding = null)
		{
			if(encoding == null)
				encoding =_defaultEncoding;

			byte[] bytes = GetStringBytes(data, encoding);
			return EncryptWithUserKey(bytes);
		}

		public string EncryptWithUserKey(byte[] data)
		{
			return EncryptWithKey(data, Xor(_uk));
		}

		public string EncryptWithPasswordKey(string data, Encoding encoding = null)
		{
			if (encoding == null)
				encoding = _defaultEncoding;

			byte[] bytes = GetStringBytes(data, encoding);
			return EncryptWithPasswordKey(bytes);
		}

		private byte[] GetStringBytes(string data, Encoding encoding)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			return encoding.GetBytes(data);
		}

		public string EncryptWithPasswordKey(SecureString data)
		{
			var ptr = IntPtr.Zero;
			char[] chars = new char[data.Length];
			try
			{
				ptr = Marshal.SecureStringToBSTR(data);
				Marshal.Copy(ptr, chars, 0, chars.Length);
				// Encodes as UTF-16 rather than the UTF-8 default, so decrypt with
				// Encoding.Unicode to get the same text back.
				byte[] bytes = Encoding.Unicode.GetBytes(chars);
				return EncryptWithPasswordKey(bytes);
			}
			finally
			{
				// Runs on success or failure, wiping the plain-text characters and zeroing the
				// unmanaged BSTR before freeing it.
				Array.Clear(chars, 0, chars.Length);
				if(ptr != IntPtr.Zero)
					Marshal.ZeroFreeBSTR(ptr);
			}
		}
		public string EncryptWithPasswordKey(byte[] data)
		{
			return EncryptWithKey(data, Xor(_pk));
		}

		private string EncryptWithKey(byte[] data, string key)
		{
			if(data == null)
				throw new ArgumentNullException(nameof(data));

			var encrypt = EncryptInternal(data, key);
			return Convert.ToBase64String(encrypt);
		}

		private byte[] EncryptInternal(byte[] data, string password)
		{
			var salt = Encoding.UTF8.GetBytes("<salt-placeholder>");

			using (var key = new Rfc2898DeriveBytes(password, salt))
			{
				using (var algorithm = Aes.Create())
				{
					if(algorithm == null)
						return null;

					// The key is the first 32 bytes and the IV the next 16 (the 128-bit AES block)
					// of one derived stream, so the same password and salt reproduce both in
					// DecryptInternal.
					algorithm.Key = key.GetBytes(256 / 8);
					algorithm.IV = key.GetBytes(algorithm.BlockSize / 8);

					using (var ms = new System.IO.MemoryStream())
					{
						using (var cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
						{
							cs.Write(data, 0, data.Length);
							// Closing the CryptoStream writes the final padded block, and
							// MemoryStream.ToArray still works after the stream is closed.
							cs.Close();
						}

						ms.Close();
						return ms.ToArray();
					}
				}
			}
		}

		public byte[] DecryptWithUserKeyToByteArray(string data)
		{
			return DecryptToByteArray(data, Xor(_uk));
		}
		public string DecryptWithUserKeyToString(string data, Encoding encoding = null)
		{
			char[] chars = DecryptToChars(data, Xor(_uk), encoding);
			return new string(chars);
		}
		public SecureString DecryptWithUserKeyToSecureString(string data, Encoding encoding = null)
		{
			return DecryptToSecureString(data, Xor(_uk), encoding);
		}

		public byte[] DecryptWithPasswordKeyToByteArray(string data)
		{
			return DecryptToByteArray(data, Xor(_pk));
		}
		public string DecryptWithPasswordKeyToString(string data, Encoding encoding = null)
		{
			char[] chars = DecryptToChars(data, Xor(_pk), encoding);
			return new string(chars);
		}
		public SecureString DecryptWithPasswordKeyToSecureString(string data, Encoding encoding = null)
		{
			return DecryptToSecureString(data, Xor(_pk), encoding);
		}

		private SecureString DecryptToSecureString(string data, string key, Encoding encoding)
		{
			char[] chars = DecryptToChars(data, key, encoding);
			var secureString = new SecureString();
			foreach (var c in chars)
				secureString.AppendChar(c);

			return secureString;
		}
		private char[] DecryptToChars(string data, string key, Encoding encoding)
		{
			var bytes = DecryptToByteArray(data, key);
			if (encoding == null)
				encoding = _defaultEncoding;

			// With the default UTF-8, invalid byte sequences become U+FFFD rather than an error.
			return encoding.GetChars(bytes);
		}

		private byte[] DecryptToByteArray(string data, string key)
		{
			// Null, empty or whitespace input throws ArgumentNullException, and text that is not
			// Base64 throws FormatException on the next line.
			if (string.IsNullOrWhiteSpace(data))
				throw new ArgumentNullException(nameof(data));

			var rawData = Convert.FromBase64String(data);
			return DecryptInternal(rawData, key);
		}

		private byte[] DecryptInternal(byte[] data, string password)
		{
			var salt = Encoding.UTF8.GetBytes("<salt-placeholder>");
			using (var key = new Rfc2898DeriveBytes(password, salt))
			{
				using (var algorithm = Aes.Create())
				{
					if (algorithm == null)
						return null;

					algorithm.Key = key.GetBytes(256 / 8);
					algorithm.IV = key.GetBytes(algorithm.BlockSize / 8);
					using (var ms = new System.IO.MemoryStream())
					{
						using (var cs = new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Write))
						{
							cs.Write(data, 0, data.Length);
							// Closing flushes the last block and strips its padding, and a wrong
							// key or damaged data usually fails here with a
							// CryptographicException.
							cs.Close();
						}

						ms.Close();
						return ms.ToArray();
					}
				}
			}
		}

	}
}
