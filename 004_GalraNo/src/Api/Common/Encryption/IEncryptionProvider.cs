/*
 * Declares user-key and password-key encryption and decryption to strings, byte arrays and
 * SecureString, plus license-key decryption.
 */
using System.Security;
using System.Text;

namespace GalraNo.Api.Common.Encryption
{
    public interface IEncryptionProvider
    {
        string DecryptLicenseKey(string encryptedLicense);
        string EncryptWithUserKey(string data, Encoding encoding = null);
        string EncryptWithUserKey(byte[] data);
        string EncryptWithPasswordKey(string data, Encoding encoding = null);
        string EncryptWithPasswordKey(SecureString data);
        string EncryptWithPasswordKey(byte[] data);
        byte[] DecryptWithUserKeyToByteArray(string data);
        /// <summary>
        /// DatabaseConnectionConfigManager calls this and the password-key string variant with
        /// UTF-16 encoding for values prefixed with "#".
        /// </summary>
        string DecryptWithUserKeyToString(string data, Encoding encoding = null);
        SecureString DecryptWithUserKeyToSecureString(string data, Encoding encoding = null);
        byte[] DecryptWithPasswordKeyToByteArray(string data);
        string DecryptWithPasswordKeyToString(string data, Encoding encoding = null);
        SecureString DecryptWithPasswordKeyToSecureString(string data, Encoding encoding = null);
    }
}
