/*
 * Holds the account the services run as. Its type is an int code, and the password is kept as a
 * SecureString apart from the name and domain.
 */
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public interface IServiceAccount
    {
        public int ServiceAccountType { get; set; }
        public string ServiceAccountName { get; set; }
        public SecureString ServiceAccountPassword { get; set; }
        public string ServiceAccountDomain { get; set; }
    }
}
