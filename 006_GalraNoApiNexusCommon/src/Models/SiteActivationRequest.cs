/*
 * Carries an activation request. Gcn is a string here, though SiteActivationManager.SiteActivation
 * receives it as an int, and InstallId is optional.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class SiteActivationRequest
	{
		public Guid SiteId { get; set; }
		public string Gcn { get; set; }
		public string ClientName { get; set; }
		public string AuthKey { get; set; }
		public string EnvironmentType { get; set; }
		public Guid? InstallId { get; set; }
	}
}
