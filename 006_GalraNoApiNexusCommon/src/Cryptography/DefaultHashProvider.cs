/*
 * Hashing helpers: HMAC-SHA256 with a caller key or the instance's fixed key, SHA-256 as hex or
 * Base64, MD5 and SHA-1 as hex, and a SHA-1 digest of a login id plus a password. The hex forms
 * differ by method: Md5 writes lowercase two-digit pairs, the ToHex paths write uppercase pairs,
 * and Sha1(string) and NGString2Hex write uppercase digits with no zero padding, so their lengths
 * vary. HmacLength gives the HMAC-SHA256 size in bytes.
 */
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using GalraNo.Api.Nexus.Common.Extensions;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public class DefaultHashProvider : GalraNo.Api.Common.Encryption.IHashProvider
    {
        /// <summary>
        /// Key for the HmacHash overloads that take none, so their output for a given input is the
        /// same across calls and instances.
        /// </summary>
        private readonly byte[] _key =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        private const int PreferredKeySize = 64;

        public byte[] HmacSha256(byte[] key, byte[] message)
        {
            
            var hmac = new HMACSHA256(key);
            return hmac.ComputeHash(message);
        }

        public byte[] HmacHash(byte[] data)
        {            
            var hmac = new HMACSHA256(_key);
            return hmac.ComputeHash(data);
        }        

        public string Md5(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(bytes);
                var sb = new StringBuilder();
                foreach(var b in hash)
                {
                    // x2 gives lowercase pairs: 32 characters for MD5's 16 bytes.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }

        }

        public byte[] HmacHash(string data)
        {            
            // UTF-8 encodes the text, then signs it with the fixed key like the byte overload.
            return HmacHash(System.Text.Encoding.UTF8.GetBytes(data));
        }

        public string Hash(string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value);
            return HashBytesToHex(bytes);
        }

        public string HashBytesToHex(byte[] bytes)
        {
            using (var sha256 = new SHA256Managed())
            {
                // Uppercase hex: 64 characters for SHA-256's 32 bytes.
                return sha256.ComputeHash(bytes).ToHex();
            }

        }

        public string HashBytesToBase64(byte[] bytes)
        {
            using (var sha256 = new SHA256Managed())
            {
                return System.Convert.ToBase64String(sha256.ComputeHash(bytes));
            }

        }

        public string HmacHash(byte[] value, byte[] key)
        {
            var hmac = new HMACSHA256(key);
            // Gives the same uppercase 64-character hex as HashBytesToHex, but keyed by the
            // caller.
            return hmac.ComputeHash(value).ToHex();
        }

        public string Sha1(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(bytes);
                var sb = new StringBuilder();
                foreach (var b in hash)
                {
                    // X has no width, so a byte 0x0A writes "A"; the result runs from 20 to 40
                    // characters for SHA-1's 20 bytes.
                    sb.Append(b.ToString("X"));
                }

                return sb.ToString();
            }           
           
        }

        public byte[] Sha1(byte[] message)
        {
            using (var sha = SHA1.Create())
            {
                return sha.ComputeHash(message);
            }
        }

        private static string NGString2Hex(System.Collections.Generic.IReadOnlyCollection<byte> data)
        {
            // Each byte becomes unpadded uppercase hex except 0x7E, which becomes "0A"; bytes
            // 0x05, 0x7E, 0xFF give "50AFF". Null or empty input gives an empty string.
            return data == null || data.Count == 0 ? string.Empty : data.Aggregate(string.Empty, (current, b) => b == 0x7E ? current + "0A" : current + b.ToString("X"));
        }

        public string NGEncryptPassword(string loginId, SecureString password)
        {
            using (var sha = SHA1.Create())
            {
                // Lowercasing makes the digest ignore the case of the login id; ASCII turns any
                // non-ASCII character into '?'.
                var loginBytes = Encoding.ASCII.GetBytes(loginId.ToLower() + "nghash");
                var passBytes = password.ToUnSecureByteArray();
                var finalBytes = new byte[loginBytes.Length + passBytes.Length];
                // Login bytes go first and password bytes after them; swapping the order would
                // change every digest.
                System.Buffer.BlockCopy(loginBytes, 0, finalBytes, 0, loginBytes.Length);
                System.Buffer.BlockCopy(passBytes, 0, finalBytes, loginBytes.Length, passBytes.Length);
                return NGString2Hex(sha.ComputeHash(finalBytes));
            }
        }

        /// <summary>
        /// HashSize is in bits, so 256 / 8 gives 32 bytes.
        /// </summary>
        public int HmacLength { get; } = (new HMACSHA256().HashSize / 8);
    }
}
