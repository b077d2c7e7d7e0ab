/*
 * Fans each log call out to every registered ILogProvider, tagging it with a level name, the
 * current request Id and a UTC time from IDateTimeSource. Each public method picks the matching
 * provider method and hands the list to Log, which builds a separate LogMessage for each provider.
 * Shutdown forwards to every provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalraNo.Api.Common.DateTimes;

namespace GalraNo.Api.Common.Logger
{
	public class Logger : ILogger
	{
		private readonly IEnumerable<ILogProvider> _logProviders;
		private readonly IRequestContext _requestContext;
		private readonly IDateTimeSource _dateTimeSource;
		
		public Logger(IEnumerable<ILogProvider> logProviders, IRequestContext requestContext, IDateTimeSource dateTimeSource)
		{
			_logProviders = logProviders;
			_requestContext = requestContext;
			_dateTimeSource = dateTimeSource;
		}

		public void Debug(string message)
		{
			Log("DEBUG", _logProviders.Select(p => new Action<LogMessage>(p.Debug)), message, TimeSpan.Zero);
		}

		public void Debug(string message, params object[] objs)
		{
			// string.Format runs before any provider sees the text, so stray braces or too few
			// objs throw FormatException here.
			Log("DEBUG", _logProviders.Select(p => new Action<LogMessage>(p.Debug)), string.Format(message, objs), TimeSpan.Zero);
		}

		public void Info(string message)
		{
			Log("INFO", _logProviders.Select(p => new Action<LogMessage>(p.Info)), message, TimeSpan.Zero);
		}		

		public void Warn(string message)
		{
			Log("WARN", _logProviders.Select(p => new Action<LogMessage>(p.Warn)), message, TimeSpan.Zero);
		}	
		
		public void Fatal(string message)
		{
			Log("FATAL", _logProviders.Select(p => new Action<LogMessage>(p.Fatal)), message, TimeSpan.Zero);
		}	
		
		public void Fatal(Exception ex)
		{
			// The exception overloads log the fixed text Exception and carry the details in the
			// Exception property.
			Log("FATAL", _logProviders.Select(p => new Action<LogMessage>(p.Fatal)), "Exception", TimeSpan.Zero, ex);
		}		
		
		public void Error(string message, Exception ex)
		{
			Log("ERROR", _logProviders.Select(p => new Action<LogMessage>(p.Error)), message, TimeSpan.Zero, ex);
		}

		public void Error(string message)
		{
			Log("ERROR", _logProviders.Select(p => new Action<LogMessage>(p.Error)), message, TimeSpan.Zero);
		}

		public void Error(Exception ex)
		{
			Log("ERROR", _logProviders.Select(p => new Action<LogMessage>(p.Error)), "Exception", TimeSpan.Zero, ex);
		}

		public void Shutdown()
		{
			foreach (var provider in _logProviders)
			{				
				provider.Shutdown();
			}
		}

		/// <summary>
		/// actions is a deferred Select, so _logProviders is enumerated again on each call. Time
		/// and request Id are read once per provider, so providers can get slightly different
		/// times.
		/// </summary>
		private void Log(string type, IEnumerable<Action<LogMessage>> actions, string message, TimeSpan elapsed, Exception ex = null)
		{
			foreach (var action in actions)
			{
				action(new LogMessage
				{
					Time = _dateTimeSource.GetUtcTime(),
					Message = message,
					Type = type,
					RequestId = _requestContext.Id,
					Exception = ex,
					Elapsed = elapsed
				});
			}
		}
	}
}
