/*
 * Pairs a version string with a site id, and keeps both as strings.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class ProductVersionRequest
	{
		public String GalraNoVersion { get; set; }
		public String SiteId { get; set; }
	}
}
