/*
 * Converts SecureString values to and from encrypted text, optionally using a user key, and back
 * to plain strings.
 */
using System.Security;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public interface ISecureStringEncryptionProvider
    {
        string GetEncryptedData(SecureString key);
        SecureString GetSecureString(string encryptedData, bool decryptWithUserKey = false);
        string ConvertToUnsecureString(SecureString securePassword);
    }
}
