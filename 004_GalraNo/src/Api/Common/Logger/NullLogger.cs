/*
 * Implements ILogger with methods that do nothing, for callers that need a logger but should
 * produce no output; Shutdown also does nothing.
 */
using System;

namespace GalraNo.Api.Common.Logger
{
	public class NullLogger : ILogger
	{
		public void Debug(string message)
		{
		}

		public void Error(string message)
		{
		}

		public void Error(Exception ex)
		{
		}

		public void Error(string message, Exception ex)
		{
		}

		public void Info(string message)
		{
		}

		public void Warn(string message)
		{
		}

		public void Fatal(string message)
		{
		}

		public void Fatal(Exception ex)
		{
		}

		public void Shutdown()
		{
		}
	}
}
