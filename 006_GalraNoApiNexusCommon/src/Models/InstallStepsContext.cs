/*
 * Holds the state shared by the install and uninstall steps. The service is set at construction.
 * Every other member keeps its default until something assigns it.
 */
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Utils;
using System;
using System.Security;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class InstallStepsContext : IDisposable
	{
		public InstallStepsContext(IGalraNoService service)
		{
			Service = service;
		}

		public DatabaseConnectionComponents DatabaseSettings { get; set; }
		public IGalraNoService Service { get; set; }
		public WindowsServiceManagerConfiguration WindowsServiceManagerConfiguration { get; set; }
		public ServiceInfo ServiceInformation { get; set; }
		public ProductVersionRequest ProductVersionRequest { get; set; }
		public ProductVersionResponse ProductVersionResponse { get; set; }
		public string Arguments { get; set; }
		public string ServicePath { get; set; }
		public bool IsUninstall { get; set; }
		public DomainAccountCredentials DomainAccountCredentials { get; set; }
		public string AuthorizationKey { get; set; }
		public string InstallationDrive { get; set; }

		/// <summary>
		/// Releases only the database settings, and only when they have been assigned.
		/// </summary>
		public void Dispose()
		{
			DatabaseSettings?.Dispose();
		}
	}
}
