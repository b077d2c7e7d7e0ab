/*
 * Service account identity: type, name, domain, and a password held as a SecureString.
 */
using System.Security;

namespace GalraNo.Api.Nexus.Common.Models
{
	public interface IDomainAccountCredentials
	{
		int ServiceAccountType { get; set; }
		string ServiceAccountName { get; set; }
		SecureString ServiceAccountPassword { get; set; }
		string ServiceAccountDomain { get; set; }
	}
}
