/*
 * Holds the name, display name and status of a service.
 */
namespace GalraNo.Api.Nexus.Common.Models
{
	public class ServiceInfo
	{
		public string Name { get; set; }	
		public string Status { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// Green only for the exact string "Running"; any other status, including null, is red.
		/// </summary>
		public string Color => Status == "Running" ? "green" : "red";
	}
}
