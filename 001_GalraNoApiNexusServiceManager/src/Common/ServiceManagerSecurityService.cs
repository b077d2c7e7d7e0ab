/*
 * Checks Windows credentials by attempting a logon through the native LogonUser call and logging
 * the Win32 error when it is refused. The password stays in a SecureString until it is copied into
 * unmanaged memory for that call, and the copy is wiped afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public class ServiceManagerSecurityService : IServiceManagerSecurityService
    {
        private readonly ILogger _logger;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool LogonUser(string username, string domain, IntPtr password,
            int logonType, int logonProvider, out IntPtr userToken);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        public ServiceManagerSecurityService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Checks the credentials with a service logon (logon type 5, default provider).
        /// </summary>
        public bool ValidateUserCredentials(string username, SecureString password, string domainName)
        {
            // LogonUser takes the password as a pointer, so it is copied to an unmanaged Unicode
            // buffer; the finally block zeroes and frees that buffer even when the call fails or
            // throws.
            var passwordPointer = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                if (!LogonUser(username, domainName, passwordPointer, 5, 0, out var userToken))
                {
                    // SetLastError = true on the import keeps this error code available here.
                    _logger.Error($"The logon of '{domainName}\\{username}' failed with Win32 error {Marshal.GetLastWin32Error()}.");
                    return false;
                }

                // Only the success of the logon is needed, so the token is closed right away to
                // avoid leaking the handle.
                CloseHandle(userToken);
                return true;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPointer);
            }
        }
    }
}
