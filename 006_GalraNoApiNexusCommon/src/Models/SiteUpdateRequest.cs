/*
 * Carries a site update: relay server and client version, database name and server, environment
 * and EHR version, plus the site and practice mapping lists.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class SiteUpdateRequest
	{
		public string RelayServerName { get; set; }
		public string DatabaseName { get; set; }
		public string DatabaseServer { get; set; }
		public string RelayClientVersion { get; set; }
		public string Environment { get; set; }
		public string EhrVersion { get; set; }
		public List<SiteMapping> SiteMappings { get; set; }
		public List<PracticeMapping> PracticeMappings { get; set; }
	}
}
