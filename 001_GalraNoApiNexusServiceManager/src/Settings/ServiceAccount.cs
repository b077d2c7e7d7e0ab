/*
 * Holds a service account's type, name, domain and password, with the password kept as a
 * SecureString.
 */
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public class ServiceAccount : IServiceAccount
    {
        public int ServiceAccountType { get; set; }

        public string ServiceAccountName { get; set; }

        public SecureString ServiceAccountPassword { get; set; }

        public string ServiceAccountDomain { get; set; }
    }
}
