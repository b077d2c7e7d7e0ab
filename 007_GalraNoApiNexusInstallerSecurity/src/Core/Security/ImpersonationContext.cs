/*
 * Gets a service-logon token in the constructor and holds it until Dispose; RunImpersonated
 * executes a delegate under that token and returns its result. Both constructors copy the password
 * into unmanaged memory for LogonUser and zero and free that copy in a finally, even when logon
 * throws.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Security
{
    /// <summary>
    /// Logs an account on as a service and runs code under its identity.
    /// </summary>
    public sealed class ImpersonationContext : IDisposable
    {
        /// <summary>
        /// Logon type 5 is a service logon, so the account needs the logon-as-service right;
        /// provider 0 is the default.
        /// </summary>
        internal const int LOGON32_LOGON_SERVICE = 5;
        internal const int LOGON32_PROVIDER_DEFAULT = 0;

        private readonly SafeAccessTokenHandle m_Token;

        public ImpersonationContext(string domain, string username, string password)
        {
            var passwordPointer = password == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(password);
            try
            {
                // If Logon throws, the exception leaves the constructor once the finally has wiped
                // the password.
                m_Token = Logon(domain, username, passwordPointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPointer);
            }
        }

        /// <summary>
        /// A null password logs on a built-in account such as NETWORK SERVICE.
        /// </summary>
        public ImpersonationContext(string domain, string username, SecureString password)
        {
            var passwordPointer = password == null ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                m_Token = Logon(domain, username, passwordPointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPointer);
            }
        }

        public T RunImpersonated<T>(Func<T> func)
        {
            // The delegate runs under the account's identity, and the caller's identity is
            // restored when it returns.
            return WindowsIdentity.RunImpersonated(m_Token, func);
        }

        public void Dispose()
        {
            m_Token?.Dispose();
        }

        private static SafeAccessTokenHandle Logon(string domain, string username, IntPtr password)
        {
            if (!Native.Methods.LogonUser(username, domain, password, LOGON32_LOGON_SERVICE, LOGON32_PROVIDER_DEFAULT, out var token))
            {
                // GetLastWin32Error is read at once, before another call can overwrite it;
                // SetLastError on the import makes the code available.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return token;
        }
    }
}
