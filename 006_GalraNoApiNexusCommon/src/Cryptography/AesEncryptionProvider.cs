/*
 * Encrypts and decrypts with AES using a key and IV derived from a password by Rfc2898DeriveBytes
 * (PBKDF2). A string becomes UTF-8 bytes, then ciphertext, then Base64 text, then the hex of that
 * text's UTF-8 bytes, and Decrypt(string) undoes those layers in reverse through FromHex and
 * Base64 decoding. Objects are serialized with BinaryFormatter through ToByteArray and returned as
 * raw ciphertext with no text layers, and Decrypt(byte[]) reverses that path. Only the
 * three-argument Decrypt takes a caller password; the other methods use NGPasswordKey.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    /// <summary>
    /// Simple encryption/decryption wrapper for AES.
    /// </summary>
    public class AesEncryptionProvider : GalraNo.Api.Common.Encryption.IAesEncryptionProvider
    {
        /// <summary>
        /// Password fed to key derivation by every method that does not take one, so text from
        /// Encrypt(string) has to be decrypted with this same value, as Decrypt(string) does.
        /// </summary>
        private const string NGPasswordKey = "PASSWORD_KEY_PLACEHOLDER";

        /// <summary>
        /// Encrypts a string value.
        /// </summary>        
        /// <param name="data">Plain text value to encrypt.</param>
        /// <returns>A hex encoded string of the base64 encoded encrypted data.</returns>
        public string Encrypt(string data)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            string dataBase64String = Convert.ToBase64String(EncryptInternal(dataBytes, NGPasswordKey));
            // Example: 16 bytes of ciphertext become 24 Base64 characters and then 48 hex digits.
            return Encoding.UTF8.GetBytes(dataBase64String).ToHex();
        }
        /// <summary>
        /// Decrypts a string value into its plain-text equivalent.
        /// </summary>        
        /// <param name="data">Encrypted value to decrypt.</param>
        /// <returns>A decrypted string value.</returns>
        public string Decrypt(string data)
        {
            return Decrypt(data, NGPasswordKey, Encoding.UTF8);
        }

        public string Decrypt(string data, string password, Encoding encoding)
        {
            // FromHex rebuilds the Base64 text, which Convert then turns back into ciphertext; bad
            // hex or bad Base64 throws FormatException.
            byte[] dataBase64Bytes = Convert.FromBase64String(data.FromHex());

            var decryptedBytes = DecryptInternal(dataBase64Bytes, password);

            // The encoding has to be the one used when encrypting; Encrypt(string) uses UTF-8.
            return encoding.GetString(decryptedBytes);

        }

        /// <summary>
        /// Binary serializes and encrypts the value.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] Encrypt(object data)
        {
            // A null object gives null bytes, so EncryptInternal throws when it reads data.Length.
            byte[] dataBytes = data.ToByteArray();
            return EncryptInternal(dataBytes, NGPasswordKey);
        }

        /// <summary>
        /// Given a previously binary serialized and encrypted data, decrypt it, deserialzes and return the value.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public object Decrypt(byte[] data)
        {
            // Expects the raw ciphertext from Encrypt(object), not the hex text of the string
            // path.
            return DecryptInternal(data, NGPasswordKey).FromByteArray();
        }

        private byte[] EncryptInternal(byte[] data, string password)
        {
            // Because the salt is a constant, the same password always derives the same key and
            // IV, which is what lets DecryptInternal rebuild them.
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            using (Aes myRijndael = Aes.Create())
            {
                if (myRijndael != null)
                {
                    // Key and IV are drawn in turn from one derivation stream, so the 32-byte key
                    // (AES-256) has to be read before the 16-byte IV, here and in DecryptInternal,
                    // or the two would not match.
                    myRijndael.Key = pdb.GetBytes(32);
                    myRijndael.IV = pdb.GetBytes(16);
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, myRijndael.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(data, 0, data.Length);
                            // Closing flushes the final padded block into memoryStream; reading
                            // the stream before this would leave out the last block.
                            cryptoStream.Close();
                        }
                        memoryStream.Close();
                        // ToArray still works on a closed MemoryStream.
                        return memoryStream.ToArray();
                    }
                }
            }
            // Reached only when Aes.Create returns null.
            return null;
        }

        private byte[] DecryptInternal(byte[] data, string password)
        {
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            using (Aes myRijndael = Aes.Create())
            {
                if (myRijndael != null)
                {
                    myRijndael.Key = pdb.GetBytes(32);
                    myRijndael.IV = pdb.GetBytes(16);
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, myRijndael.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(data, 0, data.Length);
                            // Closing processes the final block and strips the padding; a wrong
                            // password or corrupted input usually throws CryptographicException
                            // here.
                            cryptoStream.Close();
                        }
                        memoryStream.Close();
                        return memoryStream.ToArray();
                    }
                }
            }
            return null;
        }

    }
}
