/*
 * Validates a username, SecureString password and domain name, returning a bool.
 */
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public interface IServiceManagerSecurityService
    {
        bool ValidateUserCredentials(string username, SecureString password, string domainName);
    }
}
