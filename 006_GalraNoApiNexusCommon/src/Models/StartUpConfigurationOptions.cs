/*
 * Holds a site id and an instance name, both strings, which are set together through the only
 * constructor.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class StartUpConfigurationOptions
	{
		public string SiteId
		{
			get;set;
		}

		public String InstanceName
		{
			get; set;
		}

		public StartUpConfigurationOptions(string siteId, string instanceName)
		{
			this.SiteId = siteId;
			this.InstanceName = instanceName;
		}

	}
}
