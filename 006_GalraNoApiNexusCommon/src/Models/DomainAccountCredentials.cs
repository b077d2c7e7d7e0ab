/*
 * Holds the service account type, name, domain and password, with the password kept as a
 * SecureString.
 */
using System.Security;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class DomainAccountCredentials : IDomainAccountCredentials
	{
		public int ServiceAccountType { get; set; }
		public string ServiceAccountName { get; set; }
		public SecureString ServiceAccountPassword { get; set; }
		public string ServiceAccountDomain { get; set; }

	}
	
}
