/*
 * P/Invoke declarations for logon and account lookup, plus a helper that grants an LSA account
 * right to a SID. CreatePrivilegedRule opens the local policy, builds a counted UTF-16 string for
 * the right name, adds the right, and in a finally frees the string and closes the policy, turning
 * each NTSTATUS into a Win32 error code.
 */
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Native
{
    /// <summary>
    /// advapi32 calls: logon, account lookup and LSA account rights.
    /// </summary>
    public static class Methods
    {
        private const int POLICY_CREATE_ACCOUNT = 0x00000010;
        private const int POLICY_LOOKUP_NAMES = 0x00000800;

        /// <summary>
        /// Length and MaximumLength are byte counts, not character counts, and Buffer points to
        /// unmanaged UTF-16 text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Takes the password as a raw pointer so callers can pass unmanaged memory they zero
        /// afterwards, as ImpersonationContext does.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, IntPtr lpszPassword,
            int dwLogonType, int dwLogonProvider, out SafeAccessTokenHandle phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LookupAccountName(string lpSystemName, string lpAccountName, IntPtr psid,
            ref int cbsid, StringBuilder domainName, ref int cbdomainLength, ref AccountType use);

        /// <summary>
        /// These LSA calls return an NTSTATUS, where 0 means success; LsaNtStatusToWinError
        /// converts it to a Win32 code.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes,
            int desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, IntPtr accountSid,
            LSA_UNICODE_STRING[] userRights, int countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        /// <summary>
        /// Grants an account right (for example SeServiceLogonRight) to the account with the given SID.
        /// </summary>
        /// <returns>0 on success, otherwise the Win32 error code.</returns>
        public static int CreatePrivilegedRule(string privilege, IntPtr sid)
        {
            var attributes = new LSA_OBJECT_ATTRIBUTES { Length = Marshal.SizeOf<LSA_OBJECT_ATTRIBUTES>() };
            // A null system name opens the local machine's policy.
            var status = LsaOpenPolicy(IntPtr.Zero, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out var policy);
            // Nothing is allocated yet, so a failed open returns its converted error with no
            // cleanup.
            if (status != 0)
                return LsaNtStatusToWinError(status);

            var buffer = Marshal.StringToHGlobalUni(privilege);
            try
            {
                var rights = new[]
                {
                    new LSA_UNICODE_STRING
                    {
                        // Lengths are in bytes: "SeServiceLogonRight" has 19 characters, giving
                        // Length 38 and MaximumLength 40, the extra two bytes covering the
                        // terminator that StringToHGlobalUni writes.
                        Buffer = buffer,
                        Length = (ushort)(privilege.Length * UnicodeEncoding.CharSize),
                        MaximumLength = (ushort)((privilege.Length + 1) * UnicodeEncoding.CharSize)
                    }
                };

                // A success status converts to 0, which callers read as success; any failure
                // becomes its Win32 code.
                return LsaNtStatusToWinError(LsaAddAccountRights(policy, sid, rights, rights.Length));
            }
            finally
            {
                // Runs on success and failure alike, freeing the name buffer and closing the
                // policy opened above.
                Marshal.FreeHGlobal(buffer);
                LsaClose(policy);
            }
        }
    }
}
