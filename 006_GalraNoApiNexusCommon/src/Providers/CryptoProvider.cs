/*
 * Computes HMAC-SHA256 and SHA-1 digests as raw bytes and an MD5 digest as a hex string. The HMAC
 * and SHA-1 objects are created per call and disposed afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class CryptoProvider : ICryptoProvider
    {
        public byte[] HmacSha256(byte[] key, byte[] message)
        {
            using (var hmacsha256 = new HMACSHA256(key))
            {
                return hmacsha256.ComputeHash(message);
            }
        }

        public byte[] Sha1(byte[] message)
        {
            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(message);
            }
        }

        public string Md5(byte[] content)
        {
            // This check sits before the try, so a null reaches the caller as
            // ArgumentNullException rather than as the generic exception below.
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            try
            {
                using (var stream = new MemoryStream(content))
                {
                    // BitConverter yields pairs such as "0A-1B"; removing the dashes leaves 32
                    // uppercase hex characters for the 16-byte MD5 digest.
                    return BitConverter.ToString(MD5.Create().ComputeHash(stream)).Replace("-",string.Empty);
                }
            }
            catch
            {
                throw new Exception("Unable to compute MD5 hash of the content");
            }
        }
    }
}
