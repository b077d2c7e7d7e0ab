/*
 * Every member is asynchronous; the checks that take a password come in a plain-string form and a
 * SecureString form, and GetBuiltInEffectiveRights takes no password and defaults to LocalSystem.
 */
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using GalraNo.Api.Nexus.Installer.SecurityHelper.Grpc;

namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Security
{
    /// <summary>
    /// Credential checks, the logon-as-service right and folder rights for service accounts.
    /// </summary>
    public interface ISecurityService : IDisposable
    {
        Task<bool> AddLogonAsServiceRights(string username, string domain);
        Task<FileSystemRights> GetBuiltInEffectiveRights(string path, BuiltInUser user = BuiltInUser.LocalSystem);
        Task<FileSystemRights> GetEffectiveRights(string path, string username, string password, string domain);
        /// <summary>
        /// The Securely variants take a SecureString, so the password need not exist as a managed
        /// string.
        /// </summary>
        Task<FileSystemRights> GetEffectiveRightsSecurely(string location, string username, SecureString password, string domain);
        /// <summary>
        /// Checks membership in a WindowsBuiltInRole for the account the credentials name.
        /// </summary>
        Task<bool> IsUserInRole(string username, string password, string domain, WindowsBuiltInRole role);
        Task<bool> ValidateUserCredentials(string username, string password, string domain);
        Task<bool> ValidateUserCredentialsSecurely(string username, SecureString password, string domain);
    }
}
