/*
 * Carries a practice's identity and address under PascalCase names, tied to a site. IsDeleted
 * stays a string, like Practice.delete_ind.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class PracticeMapping
	{
		public string PracticeId { get; set; }
		public string PracticeName { get; set; }
		public string AddressLine1 { get; set; }
		public string AddressLine2 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
		public string IsDeleted { get; set; }
		public Guid SiteId { get; set; }
	}
}
