/*
 * Represents one progress update: a caller-supplied progress value, a stage message such as
 * "Extracting Package", and the service type it concerns.
 */
using GalraNo.Api.Nexus.Common.Enums;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class ProgressReporting
	{
		public ProgressReporting(int progress, string message, ServiceType serviceType)
		{
			Progress = progress;
			Message = message;
			ServiceType = serviceType;
		}

		public int Progress { get; set; }
		public string Message { get; set; }
		public ServiceType ServiceType { get; set; }
	}
}
