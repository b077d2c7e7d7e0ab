/*
 * Carries one entry from Logger to each ILogProvider; ToString serializes every property,
 * Exception and Elapsed included, to JSON with Json.NET.
 */
using System;
using Newtonsoft.Json;

namespace GalraNo.Api.Common.Logger
{
	public class LogMessage
	{
		public DateTime Time { get; set; }

		public string RequestId { get; set; }

		public string Message { get; set; }

		public Exception Exception { get; set; }

		public TimeSpan Elapsed { get; set; }

		public string Type { get; set; }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
