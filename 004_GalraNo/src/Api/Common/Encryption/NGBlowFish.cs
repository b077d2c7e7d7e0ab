using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace GalraNo.Api.Common.Encryption
{
	/// <summary>
	/// Blowfish (ECB, zero padded) over Base64 text, as the licence keys are stored.
	/// The key is taken as ISO-8859-1 bytes, the encoding the key string is built with.
	/// </summary>
	public class NGBlowFish
	{
		public string DecryptStringUnsafe(string cipherText, string key)
		{
			if (string.IsNullOrEmpty(cipherText))
				throw new ArgumentNullException(nameof(cipherText));

			var data = Convert.FromBase64String(cipherText);
			if (data.Length % 8 != 0)
				throw new FormatException("The cipher text is not a whole number of Blowfish blocks.");

			var engine = new BlowfishEngine();
			engine.Init(false, new KeyParameter(Encoding.GetEncoding("ISO-8859-1").GetBytes(key)));
			var plain = new byte[data.Length];
			for (int offset = 0; offset < data.Length; offset += 8)
				engine.ProcessBlock(data, offset, plain, offset);

			return Encoding.UTF8.GetString(plain).TrimEnd('\0');
		}
	}
}
