/*
 * Windows account and file-permission checks for an installer, run on thread-pool tasks so callers
 * can await them. Credential checks use either an AccountManagement principal context (the local
 * machine, or a domain found through its rootDSE) or a native LogonUser call. Effective-rights
 * queries impersonate the account through ImpersonationContext, collect the SIDs of the current
 * token, and pass them to the private GetEffectiveRights, which merges the path's allow and deny
 * rules. IsUserInRole first grants the service logon right through the native CreatePrivilegedRule
 * call, with the account's SID from a two-pass LookupAccountName. Failures are logged through the
 * shared Logger and reported as false or as an empty rights value.
 */
using Microsoft.Win32.SafeHandles;
using GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Native;
using GalraNo.Api.Nexus.Installer.SecurityHelper.Grpc;
using GalraNo.Api.Nexus.Installer.SecurityHelper.Logging;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using DsContext = System.DirectoryServices.ActiveDirectory.DirectoryContext;
using DsContextType = System.DirectoryServices.ActiveDirectory.DirectoryContextType;
using DsDomain = System.DirectoryServices.ActiveDirectory.Domain;
using DsDirectoryEntry = System.DirectoryServices.DirectoryEntry;

namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Security
{
    /// <summary>
    /// Security service.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S1125:Boolean literals should not be redundant", Justification = "<Pending>")]        
    public class SecurityService : ISecurityService, IDisposable
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityService"/> class.
        /// </summary>
        public SecurityService()
        {            
            // The logger comes from Logger.GetInstance and is the only member the parameterless
            // constructor sets, so m_LocalSystem stays false unless the other overload is used.
            m_Logger = Logger.GetInstance();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityService"/> class; with localSystem
        /// set, built-in rights are computed for the LocalSystem account.
        /// </summary>
        public SecurityService(bool localSystem) : this()
        {
            // Only the non-NetworkService branch of GetBuiltInEffectiveRights reads this flag; it
            // then swaps the live token's SIDs for the fixed s_LocalSystemIdentifiers list.
            m_LocalSystem = localSystem;
        }

        #endregion
        #region Base Class Member Overrides

        /// <summary>
        /// Releases all resources used by this <see cref="SecurityService"/>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only records that disposal happened; a second call finds the flag already set and
            // does nothing more.
            if (!m_DisposedValue)
            {
                m_DisposedValue = true;
            }
        }

        #endregion
        #region ISecurityService Implementation

        /// <summary>
        /// Adds logon rights as a service.
        /// </summary>
        /// <param name="username">The username for the security principal.</param>
        /// <param name="domain">The domain where the user is located.</param>
        /// <returns>The result.</returns>
        public Task<bool> AddLogonAsServiceRights(string username, string domain)
        {
            // The lookup and native call run on a thread-pool task, and every failure path yields
            // false rather than a faulted task.
            return Task.Run(() =>
            {
                // Frees both unmanaged buffers; each return path after the allocations calls it
                // exactly once.
                void Cleanup(IntPtr secIdPtr, IntPtr secIdentifier)
                {
                    Marshal.FreeHGlobal(secIdPtr);
                    Marshal.FreeHGlobal(secIdentifier);
                }

                m_Logger.Info($"Granting 'Log On As A Service' rights for effected account '{username}'.");
                try
                {
                    // Local aliases drop the domain prefix. For example, domain "." with user
                    // "svc" gives "svc", while domain "CORP" gives "CORP\svc". The domain is not
                    // trimmed here, unlike in ValidateUserCredentials.
                    var accountName = string.IsNullOrWhiteSpace(domain) || domain == "." || domain == "localhost" || domain == Environment.MachineName
                        ? username
                        : $"{domain}\\{username}";
                    var user = new NTAccount(accountName);
                    
                    // This buffer is sized from the account name's character count and is only
                    // passed to Cleanup.
                    IntPtr secIdPtr = Marshal.AllocHGlobal(user.Value.Length);
                    // LookupAccountName hands back an unmanaged SID that this method now owns, so
                    // Cleanup frees it on failure as well as on success.
                    if (!LookupAccountName(accountName, out var secIdentifier, out var accountDomain, out var type))
                    {
                        Cleanup(secIdPtr, secIdentifier);
                        return false;
                    }

                    // The native call reports success as 0; any other value is logged as the error
                    // code and makes the method return false.
                    var result = Native.Methods.CreatePrivilegedRule(Privileges.SeServiceLogonRight, secIdentifier);
                    if (result != 0)
                    {
                        m_Logger.Error($"Unable to grant 'Log as Service' rights. [Error={result})");
                        Cleanup(secIdPtr, secIdentifier);
                        return false;
                    }

                    Cleanup(secIdPtr, secIdentifier);
                    m_Logger.Info($"Successfully granted 'Log as Service' rights to '{username}'.");
                    return true;
                }
                catch (Exception ex)
                {
                    // The exception is logged, and control falls through to the shared false
                    // return below.
                    m_Logger.Error($"An exception occurred granting 'Log as Service' rights for '{username}'.");
                    m_Logger.Error($"Exception details: {ex}");
                }

                return false;
            });
        }

        /// <summary>
        /// Gets built in user rights for a path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="user">The default built in user.</param>
        /// <returns>The effective rights.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S6966:Awaitable method should be used", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        public Task<FileSystemRights> GetBuiltInEffectiveRights(string path, BuiltInUser user)
        {
            // Returns a FileSystemRights bit set; the value 0 (no rights) is used for every
            // failure this method catches.
            return Task.Run<FileSystemRights>(() =>
            {
                try
                {
                    m_Logger.Info($"Getting builtin effective rights for '{path}'.");

                    IEnumerable<string> sids;
                    // NetworkService is handled by impersonating it, so the SIDs come from a real
                    // token of that account rather than from the caller's process.
                    if (user == BuiltInUser.NetworkService)
                    {
                        var sid = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
                        var ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;

                        // The text before the first backslash becomes the domain and the rest
                        // becomes the user name.
                        var index = ntAccount.Value.IndexOf('\\');
                        string domain = ntAccount.Value.Substring(0, index);
                        string username = ntAccount.Value.Substring(index + 1);

                        // A null password is passed because the built-in account is logged on
                        // without one.
                        using (var context = new ImpersonationContext(domain, username, (SecureString)null))
                        {
                            return context.RunImpersonated(() =>
                            {
                                // Inside RunImpersonated, WindowsIdentity.GetCurrent returns the
                                // impersonated token, so these SIDs belong to NetworkService.
                                var identifiers = GetSecurityIdentifiers();
                                return GetEffectiveRights(path, identifiers);
                            });
                        }
                    }
                    else
                    {
                        // Without impersonation, the SIDs are either the fixed LocalSystem set or
                        // those of whatever identity the current process runs as.
                        sids = m_LocalSystem ? s_LocalSystemIdentifiers : GetSecurityIdentifiers();
                        return GetEffectiveRights(path, sids);
                    }
                }
                catch (Win32Exception ex)
                {
                    // Only Win32Exception is caught here. Other exceptions, such as from the SID
                    // translation, fault the task instead of returning 0.
                    m_Logger.Error($"Failed to get builtin effective rights.");
                    m_Logger.Error($"Details: {ex}");
                }

                return 0;
            });
        }

        /// <summary>
        /// Gets the effective rights for a specified user.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="domain">The domain (if applicable).</param>
        /// <returns>The FileSystemRights.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S6966:Awaitable method should be used", Justification = "<Pending>")]
        public Task<FileSystemRights> GetEffectiveRights(string path, string username, string password, string domain)
        {
            // Same flow as the NetworkService branch above, but with caller-supplied credentials.
            // The result is the rights of the impersonated token on the path, or 0 on failure.
            return Task.Run<FileSystemRights>(() =>
            {
                m_Logger.Info($"Getting effective rights for '{domain}\\{username}' to '{path}'.");

                try
                {
                    using (var context = new ImpersonationContext(domain, username, password))
                    {
                        // The SID collection and the ACL read both happen while impersonating, so
                        // the file is also opened as that user; an access failure there becomes 0
                        // inside the private GetEffectiveRights.
                        return context.RunImpersonated(() => 
                        {
                            var identifiers = this.GetSecurityIdentifiers();
                            return GetEffectiveRights(path, identifiers);
                        });
                    }
                }
                catch (Win32Exception ex)
                {
                    // Reached when ImpersonationContext cannot log the account on; the method then
                    // returns no rights.
                    m_Logger.Error($"Failed to get effective rights.");
                    m_Logger.Error($"Details: {ex}");
                }

                return 0;
            });
        }

        /// <summary>
        /// Check if a user is in a role.
        /// </summary>
        /// <param name="username">Username to check.</param>
        /// <param name="password">Password of user.</param>
        /// <param name="domain">Domain of user.</param>
        /// <param name="role">Windows role.</param>
        /// <returns>True if user is in role, false otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S6966:Awaitable method should be used", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        public async Task<bool> IsUserInRole(string username, string password, string domain, WindowsBuiltInRole role)
        {
            // The role check runs only after the service logon right has been granted. If granting
            // fails, the method returns false without trying to log on.
            var rightsSuccess = await this.AddLogonAsServiceRights(username, domain).ConfigureAwait(false);

            if (!rightsSuccess) { return false; }

            try
            {
                using (var context = new ImpersonationContext(domain, username, password))
                {
                    // IsInRole is evaluated against the impersonated token, so group membership
                    // reflects that account's logon and not the caller's.
                    return context.RunImpersonated(() =>
                    {
                        var identity = WindowsIdentity.GetCurrent();
                        var principal = new WindowsPrincipal(identity);
                        return principal.IsInRole(role);
                    });
                }
            }
            catch (Win32Exception ex)
            {
                // Only Win32Exception is caught; other exceptions propagate out of the awaited
                // task.
                m_Logger.Error($"Failed to check user role.");
                m_Logger.Error($"Details: {ex}");
            }

            return false;
        }

        /// <summary>
        /// Validates a user's credentials.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The associated password.</param>
        /// <param name="domain">The domain (if applicable).</param>
        /// <returns>True if credentials are valid.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S6966:Awaitable method should be used", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        public Task<bool> ValidateUserCredentials(string username, string password, string domain)
        {
            // Any exception inside, including an unreachable domain or failed directory lookup, is
            // turned into false.
            return Task.Run<bool>(() =>
            {
                try
                {
                    // Trimming happens before the local-alias test, so " . " is treated as the
                    // local machine. A null domain stays null and takes the machine branch.
                    domain = domain?.Trim();
                    m_Logger.Info($"Validating user credentials: {domain}\\{username}.");

                    System.DirectoryServices.AccountManagement.PrincipalContext context;
                    // Empty, ".", "localhost" or the machine name validate against the local SAM;
                    // anything else is resolved as an Active Directory domain.
                    if (string.IsNullOrWhiteSpace(domain) || domain == "." || domain == "localhost" || domain == Environment.MachineName)
                    {
                        context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine);
                    }
                    else
                    {
                        // GetDomain resolves the DNS or NetBIOS name to the domain object, whose
                        // Name is used as the server for the principal context.
                        var ctx = new DsContext(DsContextType.Domain, domain);
                        using (var d = DsDomain.GetDomain(ctx))
                        using (var de = new DsDirectoryEntry("LDAP://" + domain + "/rootDSE"))
                        {
                            // The rootDSE defaultNamingContext supplies the container
                            // distinguished name, so lookups are rooted at the domain's naming
                            // context.
                            var defaultNc = de.Properties["defaultNamingContext"].Value as string;
                            context = new System.DirectoryServices.AccountManagement.PrincipalContext(
                                System.DirectoryServices.AccountManagement.ContextType.Domain,
                                d.Name,
                                defaultNc);
                        }
                    }

                    // The context built in either branch is disposed here, after
                    // ValidateCredentials returns.
                    using (var pc = context)
                    {
                        // Negotiate lets the platform pick Kerberos or NTLM; wrong credentials
                        // give false, not an exception.
                        return pc.ValidateCredentials(username, password,
                            System.DirectoryServices.AccountManagement.ContextOptions.Negotiate);
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error($"An exception occurred trying to validate the credentials for '{domain}\\{username}'.");
                    m_Logger.Error($"Exception Details: {ex}");

                    return false;
                }
            });
        }

        /// <summary>
        /// Gets the effective rights for a specified user.
        /// </summary>
        /// <param name="location">The path to the file.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="domain">The domain (if applicable).</param>
        /// <returns>The FileSystemRights.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S6966:Awaitable method should be used", Justification = "<Pending>")]
        public Task<FileSystemRights> GetEffectiveRightsSecurely(string location, string username, SecureString password, string domain)
        {
            // Behaves like GetEffectiveRights with a string password, but the password stays in
            // SecureString form all the way to ImpersonationContext.
            return Task.Run<FileSystemRights>(() =>
            {
                m_Logger.Info($"Getting effective rights for '{domain}\\{username}' to '{location}'.");
                
                try
                {
                    // The caller's SecureString is copied and the copy is disposed after use, so
                    // the caller's instance is neither changed nor disposed. A null password
                    // throws outside the Win32Exception filter and faults the task.
                    using (var secureCopy = password.Copy())
                    {
                        // Making the copy read-only keeps ImpersonationContext from modifying it.
                        secureCopy.MakeReadOnly();
                        using (var context = new ImpersonationContext(domain, username, secureCopy))
                        {
                            return context.RunImpersonated(() => 
                            {
                                var identifiers = this.GetSecurityIdentifiers();
                                return GetEffectiveRights(location, identifiers);
                            });
                        }
                    }
                }
                catch (Win32Exception ex)
                {
                    m_Logger.Error($"Failed to get effective rights.");
                    m_Logger.Error($"Details: {ex}");
                }

                return 0;
            });
        }

        /// <summary>
        /// Validates the specified password securely.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="domain">The domain.</param>
        /// <returns>The result.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        public Task<bool> ValidateUserCredentialsSecurely(string username, SecureString password, string domain)
        {
            // Runs synchronously on the calling thread and wraps the outcome in an
            // already-completed task.
            var passwordPointer = IntPtr.Zero;
            SafeAccessTokenHandle tokenHandle = null;

            try
            {
                // This log line shows the domain before it is trimmed on the next line.
                m_Logger.Info("Validating user credentials: " + domain + "\\" + username);
                domain = domain?.Trim();
                
                // The password is copied into unmanaged Unicode memory only for the LogonUser
                // call; the finally block zeroes and frees it.
                passwordPointer = Marshal.SecureStringToGlobalAllocUnicode(password);
                // The LogonUser result is the answer: true when the service-type logon succeeds.
                // The token is not used beyond this check.
                return Task.FromResult(Native.Methods.LogonUser(username, domain, passwordPointer, ImpersonationContext.LOGON32_LOGON_SERVICE, ImpersonationContext.LOGON32_PROVIDER_DEFAULT, out tokenHandle));
            }
            catch (Exception ex)
            {
                // Any failure before or during the logon call is logged and reported as false.
                m_Logger.Error($"An exception occurred trying to validate the credentials for '{domain}\\{username}'.{Environment.NewLine}Exception details: {ex}");
                return Task.FromResult(false);
            }
            finally
            {
                // Cleanup runs on every path, so the plain-text password buffer does not outlive
                // the call and the logon token is closed.
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPointer);
                tokenHandle?.Dispose();
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Gets the actual effective rights from a path.
        /// </summary>
        /// <param name="path">The path to file or folder.</param>
        /// <param name="sids">The list of security identifiers.</param>
        /// <returns>The rights.</returns>
        [SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        [SuppressMessage("Major Bug", "S2583:Conditionally executed code should be reachable", Justification = "<Pending>")]
        private FileSystemRights GetEffectiveRights(string path, IEnumerable<string> sids)
        {
            // Any exception, such as a missing path or denied ACL read, is logged and returned as
            // 0 (no rights).
            try
            {
                // The SIDs are materialized once, because they are both logged and searched for
                // each rule.
                var identifiers = sids.ToList();

                m_Logger.Debug($"Computing effective rights for the following sids:{Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", identifiers)}");
                // GetAccessRules(true, true, ...) returns explicit and inherited rules with
                // identities as SIDs, so they compare directly against the string SIDs.
                var authorizationRules = new FileInfo(path).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));

                // Rules for principals not in the token's SID list are ignored entirely.
                var rules = authorizationRules.Cast<FileSystemAccessRule>()
                    .Where(rule => 
                        identifiers.Contains(rule.IdentityReference.Value));

                // Allow and deny bits are each OR-ed over all matching rules, no matter what order
                // the rules come in.
                FileSystemRights allowed = 0, denied = 0;
                foreach (var rule in rules)                
                {
                    if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        denied |= rule.FileSystemRights;
                    }
                    else
                    {
                        allowed |= rule.FileSystemRights;
                    }
                }

                // Any denied bit removes the same allowed bit. For example, an allow of Read
                // (0x20089) plus an allow of Write (0x116) with a deny of Write gives 0x2019F &
                // ~0x116 = 0x20089, which is Read.
                var result = allowed & ~denied;
                m_Logger.Info($"Effective rights for '{path}': {result}");

                return result;
            }
            catch (Exception ex)
            {
                m_Logger.Error($"An exception occurred checking acl for '{path}'.");
                m_Logger.Error($"Exception Details: {ex}");
                return 0;
            }
        }

        /// <summary>
        /// Gets the group security identifiers for a security identifier.
        /// </summary>
        /// <param name="identifier">The security identifier.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="accountType">The type of account.</param>
        /// <returns>The security identifiers.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        private List<string> GetGroupSids(SecurityIdentifier identifier,
            string domainName, AccountType accountType)
        {
            // On an exception, the SIDs gathered before the failure are still returned; the list
            // is never null.
            List<string> identifiers = new List<string>();
            
            System.DirectoryServices.AccountManagement.PrincipalContext context = null;
            System.DirectoryServices.AccountManagement.UserPrincipal user = null;
            System.DirectoryServices.AccountManagement.GroupPrincipal userGroup = null;

            try
            {
                domainName = domainName?.Trim();
                // Same local-alias rule as ValidateUserCredentials: empty, ".", "localhost" or the
                // machine name use the machine context, and other names go through the domain's
                // rootDSE.
                if (string.IsNullOrWhiteSpace(domainName) || domainName == "." || domainName == "localhost" || domainName == Environment.MachineName)
                {
                    context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine);
                }
                else
                {
                    var ctx = new DsContext(DsContextType.Domain, domainName);
                    using (var d = DsDomain.GetDomain(ctx))
                    using (var de = new DsDirectoryEntry("LDAP://" + domainName + "/rootDSE"))
                    {
                        var defaultNc = de.Properties["defaultNamingContext"].Value as string;
                        context = new System.DirectoryServices.AccountManagement.PrincipalContext(
                            System.DirectoryServices.AccountManagement.ContextType.Domain,
                            d.Name,
                            defaultNc);
                    }
                }

                // Only user and group account types are looked up; any other type leaves both
                // principals null and returns an empty list.
                if (accountType == AccountType.SidTypeUser)
                {
                    user = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(context, 
                        System.DirectoryServices.AccountManagement.IdentityType.Sid, identifier.Value);
                }
                else if (accountType == AccountType.SidTypeGroup)
                {
                    userGroup = System.DirectoryServices.AccountManagement.GroupPrincipal.FindByIdentity(
                        context, System.DirectoryServices.AccountManagement.IdentityType.Sid, 
                        identifier.Value);
                }

                if (user != null)
                {
                    // GetAuthorizationGroups returns the security groups that apply to the user's
                    // authorization, including nested ones.
                    using (var userGroups = user.GetAuthorizationGroups())
                    {
                        foreach (var group in userGroups)
                        {
                            identifiers.Add(group.Sid.Value);
                            // Each enumerated group principal is disposed as soon as its SID
                            // string has been read.
                            group.Dispose();
                        }
                    }
                }

                if (userGroup != null)
                {
                    using (var userGroups = userGroup.GetGroups())
                    {
                        // For a group, GetGroups lists the groups it is a direct member of.
                        foreach (var group in userGroups)
                        {
                            identifiers.Add(group.Sid.Value);
                            group.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error($"An exception occurred while retrieving group sids for '{identifier.Value}");
                m_Logger.Error($"Exception Details: {ex}");
            }
            finally
            {
                // The finally block disposes the context and whichever principal was found, on
                // success and failure alike.
                context?.Dispose();
                user?.Dispose();
                userGroup?.Dispose();
            }

            return identifiers;
        }

        /// <summary>
        /// Gets the security identifiers for the current user.
        /// </summary>
        /// <returns>The security identifiers.</returns>
        private IEnumerable<string> GetSecurityIdentifiers()
        {
            // Under impersonation this is the impersonated token, which is why callers invoke it
            // inside RunImpersonated.
            var identity = WindowsIdentity.GetCurrent();
            // A null Groups collection yields an empty list rather than an exception. The user's
            // own SID is then added, so it is checked against the ACL alongside the groups.
            var identifiers = identity.Groups?.Select(g => g.Value).ToList() ?? new List<string>();
            if (identity.User != null) identifiers.Add(identity.User.Value);

            return identifiers;
        }

        /// <summary>
        /// Lookup an account name.
        /// </summary>
        /// <param name="account">The name of the account.</param>
        /// <param name="sid">The security identifier.</param>
        /// <param name="domain">The domain portion of the account.</param>
        /// <param name="type">The type of account.</param>
        /// <returns>True if successful, false otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S2953:Methods named \"Dispose\" should implement \"IDisposable.Dispose\"", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeAnalysisCorrectness", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
        private bool LookupAccountName(string account, out IntPtr sid, out string domain, out Native.AccountType type)
        {
            // The out values are set first, so callers see zero, null and default on every path.
            sid = IntPtr.Zero;
            domain = null;
            type = default(Native.AccountType);

            int cbSid = 0;
            int cbDomainSize = 0;
            var sbDomain = new StringBuilder();
            
            // The first call passes zero-sized buffers, so it fails by design and reports the
            // required SID and domain sizes in cbSid and cbDomainSize.
            Native.Methods.LookupAccountName(string.Empty, account, sid, ref cbSid, sbDomain, ref cbDomainSize, ref type);
            sbDomain = new StringBuilder(cbDomainSize);

            // The SID buffer is allocated with the reported size and handed to the caller even if
            // the second call fails, so the caller must always free it.
            sid = Marshal.AllocHGlobal(cbSid);
            var result = Native.Methods.LookupAccountName(string.Empty, account, sid, ref cbSid, sbDomain,
                ref cbDomainSize, ref type);

            if (!result)
            {
                // The Win32 error is captured straight after the failing call, before other calls
                // can overwrite it, and is logged without throwing.
                var ex = new Win32Exception(Marshal.GetLastWin32Error());
                m_Logger.Error($"LookupAccountName failed: {ex}");
            }
            else
            {
                domain = sbDomain.ToString();
            }

            return result;
        }

        #endregion
        /// <summary>
        /// Shared logger from Logger.GetInstance; every public method writes its progress and
        /// failures here.
        /// </summary>
        private readonly Logger m_Logger;
        /// <summary>
        /// Set only by the constructor, so a given instance always answers built-in queries in the
        /// same way.
        /// </summary>
        private readonly bool m_LocalSystem;
        /// <summary>
        /// Flipped once by Dispose(bool) and not read anywhere else in this class.
        /// </summary>
        private bool m_DisposedValue;

        /// <summary>
        /// The LocalSystem account and the groups in its token: Administrators, Everyone and
        /// Authenticated Users.
        /// </summary>
        private static readonly string[] s_LocalSystemIdentifiers = { "S-1-5-18", "S-1-5-32-544", "S-1-1-0", "S-1-5-11" };

        /// <summary>
        /// Public disposal funnels into Dispose(bool) with disposing set to true, which only marks
        /// the instance as disposed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S3971:\"GC.SuppressFinalize\" should not be called", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA1816:Dispose methods should call SuppressFinalize", Justification = "<Pending>")]
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Tells the garbage collector that no finalization is needed for this instance after
            // an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
