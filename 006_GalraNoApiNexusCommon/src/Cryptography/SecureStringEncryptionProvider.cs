/*
 * Converts secrets between SecureString and encrypted text, leaving the encryption itself to the
 * injected IEncryptionProvider. GetEncryptedData copies the SecureString through a BSTR into a
 * char array, encodes it as UTF-16 and encrypts it with the password key. GetSecureString decrypts
 * with the user key or the password key, decodes UTF-16 and rebuilds a SecureString. Both
 * directions use Encoding.Unicode, so a value round-trips when it is decrypted with the key it was
 * encrypted with.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using GalraNo.Api.Common.Encryption;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public class SecureStringEncryptionProvider : ISecureStringEncryptionProvider
    {
        private readonly GalraNo.Api.Common.Encryption.IEncryptionProvider _encryptionProvider;

        public SecureStringEncryptionProvider(GalraNo.Api.Common.Encryption.IEncryptionProvider encryptionProvider)
        {
            _encryptionProvider = encryptionProvider;
        }

        public string GetEncryptedData(SecureString key)
        {
            IntPtr unmanagedBytes = IntPtr.Zero;            
            // Sized from the SecureString's length, so exactly that many characters are copied out
            // of the BSTR.
            char[] characters = new char[key.Length];

            try
            {
                unmanagedBytes = Marshal.SecureStringToBSTR(key);
                Marshal.Copy(unmanagedBytes, characters, 0, characters.Length);                
                var bytes = Encoding.Unicode.GetBytes(characters);
                return _encryptionProvider.EncryptWithPasswordKey(bytes);
                
            }
            finally
            {                
                // Clears the managed copy and then zeroes and frees the BSTR, even when encryption
                // throws.
                Array.Clear(characters, 0, characters.Length);                
                Marshal.ZeroFreeBSTR(unmanagedBytes);
            }
        }

        public SecureString GetSecureString(string encryptedData, bool decryptWithUserKey)
        {
            // GetEncryptedData always uses the password key, so its output needs
            // decryptWithUserKey set to false.
            var byteCharArray = decryptWithUserKey ? _encryptionProvider.DecryptWithUserKeyToByteArray(encryptedData) : _encryptionProvider.DecryptWithPasswordKeyToByteArray(encryptedData);
            var charArray = Encoding.Unicode.GetChars(byteCharArray);
            var password = new SecureString();
            foreach (char character in charArray)
            {
                password.AppendChar(character);
            }
            return password;
        }

        public string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null)
                throw new ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // The unmanaged copy is zeroed and freed in finally once the managed string has
                // been built from it.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Conditional on DEBUG, so calls to this method are dropped when that symbol is not
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void PlainTextPassword(SecureString secureString)
        {
            // Convert secure string to string instance in plain text.
            var credential = new NetworkCredential(string.Empty, secureString);
        }
    }
}
