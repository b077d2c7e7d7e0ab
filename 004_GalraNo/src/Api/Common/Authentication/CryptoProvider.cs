/*
 * Wraps the .NET hash classes behind ICryptoProvider. SignatureProvider uses it for the body and
 * query digests, for the password-derived key and for the final HMAC. Each call creates and
 * disposes its own hash object, so nothing is shared between calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace GalraNo.Api.Common.Authentication
{
    public interface ICryptoProvider
    {
        byte[] HmacSha256(byte[] key, byte[] message);
        byte[] Sha1(byte[] message);
        string Md5(byte[] content);
    }

    public class CryptoProvider : ICryptoProvider
    {
        public byte[] HmacSha256(byte[] key, byte[] message)
        {
            using (var hmacSha256 = new HMACSHA256(key))
            {
                return hmacSha256.ComputeHash(message);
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
            if (content == null)
                throw new ArgumentNullException("content");
            try
            {
                using (var stream = new MemoryStream(content))
                using (var md5 = MD5.Create())
                {
                    // Produces 32 uppercase hex characters with the dashes from BitConverter
                    // removed; empty content still gives the digest of zero bytes.
                    return BitConverter.ToString(md5
                        .ComputeHash(stream))
                        .Replace("-", "");
                }
            }
            catch
            {
                // Any failure is rethrown as a plain Exception with a fixed message, without the
                // original exception attached.
                throw new Exception("Unable to compute MD5 hash of the content");
            }
        }
    }
}
