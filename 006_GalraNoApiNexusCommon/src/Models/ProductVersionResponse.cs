/*
 * Holds the product name, version and package download URL, together with the HTTP status, reason
 * phrase and any exception from the call.
 */
using System;
using System.Net;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class ProductVersionResponse
	{
		public string ProductName { get; set; }
		public string ProductVersion { get; set; }
		public string PackageDownloadUrl { get; set; }

		public HttpStatusCode StatusCode { get; set; }
		public string ReasonPhrase { get; set; }

		public Exception Exception { get; set; }
	}
}
