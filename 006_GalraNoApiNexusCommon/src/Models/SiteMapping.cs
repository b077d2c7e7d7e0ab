/*
 * Links an enterprise id and practice id pair to a portal practice Guid.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class SiteMapping
	{
		public string EnterpriseId { get; set; }
		public string PracticeId { get; set; }
		public Guid PortalPracticeId { get; set; }
	}
}
