/*
 * GetEncryptedData copies the secure string's characters out of unmanaged memory, encodes them as
 * UTF-16 and protects the bytes. GetSecureString reverses those steps, so its input must come from
 * GetEncryptedData on a machine that can unprotect it. Both methods wipe their plain-text arrays
 * in finally blocks, so the arrays are cleared even when a call throws.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Security
{
    /// <summary>
    /// Encrypts a SecureString's characters with the Windows data protection API (machine scope,
    /// as the settings it protects are kept for the whole machine) and restores them.
    /// </summary>
    public static class SecureStringHelper
    {
        public static byte[] GetEncryptedData(SecureString value)
        {
            var pointer = IntPtr.Zero;
            var chars = new char[value.Length];
            byte[] bytes = null;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                Marshal.Copy(pointer, chars, 0, chars.Length);
                bytes = Encoding.Unicode.GetBytes(chars);
                return ProtectedData.Protect(bytes, null, DataProtectionScope.LocalMachine);
            }
            finally
            {
                Array.Clear(chars, 0, chars.Length);
                if (bytes != null) Array.Clear(bytes, 0, bytes.Length);
                // This clears the unmanaged copy before freeing it, so the plain characters do not
                // stay in global memory.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public static SecureString GetSecureString(byte[] encryptedData)
        {
            // Unprotect throws CryptographicException for data protected elsewhere or altered; no
            // plain array exists yet to clear.
            var bytes = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.LocalMachine);
            var chars = Encoding.Unicode.GetChars(bytes);
            try
            {
                var value = new SecureString();
                foreach (var c in chars)
                    value.AppendChar(c);
                return value;
            }
            finally
            {
                Array.Clear(chars, 0, chars.Length);
                Array.Clear(bytes, 0, bytes.Length);
            }
        }
    }
}
