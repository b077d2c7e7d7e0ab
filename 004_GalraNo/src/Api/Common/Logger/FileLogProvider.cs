/*
 * Sets up log4net to write LogMessage objects to a size-rolled file and forwards each level call
 * to it. The FileLogProvider constructor rebuilds the repository root with one
 * RollingFileAppender, whose LogMessagePatternLayout lets LogMessageConverter turn each
 * %logMessage{option} into one LogMessage property.
 */
using System;
using System.IO;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using GalraNo.Api.Common.Configuration;

namespace GalraNo.Api.Common.Logger
{
	public class LogMessagePatternLayout : PatternLayout
	{
		/// <summary>
		/// The converter has to be registered before ActivateOptions parses ConversionPattern, or
		/// %logMessage would not resolve.
		/// </summary>
		public LogMessagePatternLayout(string conversionPattern)
		{
			AddConverter(new log4net.Util.ConverterInfo
			{
				Name = "logMessage",
				Type = typeof(LogMessageConverter)
			});
			ConversionPattern = conversionPattern;
		}
	}

	public class LogMessageConverter : log4net.Util.PatternConverter
	{
		protected override void Convert(TextWriter writer, object state)
		{
			if (state == null)
			{
				writer.Write(log4net.Util.SystemInfo.NullText);
				return;
			}

			if (!(state is LoggingEvent eventData))
			{
				writer.Write(log4net.Util.SystemInfo.NullText);
				return;
			}

			if (!(eventData.MessageObject is LogMessage message))
			{
				writer.Write(log4net.Util.SystemInfo.NullText);
				return;
			}

			// Option is the text in braces, matched case-insensitively: %logMessage{RequestId}
			// becomes requestid and writes message.RequestId. An unknown option, or a message that
			// is not a LogMessage, writes NullText.
			switch (Option.ToLower())
			{
				case "exception":
					writer.Write(message.Exception?.ToString() ?? "");
					break;
				case "message":
					writer.Write(message.Message);
					break;
				case "requestid":
					writer.Write(message.RequestId);
					break;
				case "type":
					writer.Write(message.Type);
					break;
				case "date":
					writer.Write(message.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
					break;
				default:
					writer.Write(log4net.Util.SystemInfo.NullText);
					break;
			}
		}
	}

	public class FileLogProvider : ILogProvider
	{		
		public FileLogProvider(ILogConfigManager configManager)
		{
			var hierarchy = (log4net.Repository.Hierarchy.Hierarchy) log4net.LogManager.GetRepository();
			hierarchy.Root.RemoveAllAppenders();
			// Trace is added to the level map so a configured name such as TRACE resolves; an
			// unknown name returns null and falls back to Trace.
			hierarchy.LevelMap.Add(Level.Trace);
			var level = hierarchy.LevelMap[configManager.LogLevel];            
			level ??= Level.Trace;

			hierarchy.Threshold = level;

			var layout = new LogMessagePatternLayout("[%logMessage{date}] [%logMessage{Type}] [%logMessage{RequestId}] [%logMessage{Message}] [%logMessage{exception}]%newline");
			layout.ActivateOptions();

			// Rolls by size at 20MB and keeps up to 5 backups; PreserveLogFileNameExtension puts
			// the roll number before the extension.
			var appender = new RollingFileAppender
			{
				AppendToFile = true,
				File = configManager.LogFilePath,
				Layout = layout,
				MaxSizeRollBackups = 5,
				MaximumFileSize = "20MB",
				RollingStyle = RollingFileAppender.RollingMode.Size,
				StaticLogFileName = false,
				PreserveLogFileNameExtension = true
			};

			// The filter's lower bound is Debug, so the appender drops Trace events even when the
			// threshold is Trace.
			appender.AddFilter(new LevelRangeFilter
			{
				LevelMin = Level.Debug,
				LevelMax = Level.Off
			});
			appender.Threshold = level;
			appender.ActivateOptions();

			hierarchy.Root.AddAppender(appender);
			hierarchy.Root.Level = level;
			hierarchy.Configured = true;

		}

		public void Debug(LogMessage message)
		{
            
			// The LogMessage object itself is passed so the converter can read its properties; the
			// Root logger inherits the root appender and level.
			log4net.LogManager.GetLogger("Root").Debug(message);
		}

		public void Info(LogMessage message)
		{
            
			log4net.LogManager.GetLogger("Root").Info(message);
		}

		public void Warn(LogMessage message)
		{
            
			log4net.LogManager.GetLogger("Root").Warn(message);
		}

		public void Error(LogMessage message)
		{
            
			log4net.LogManager.GetLogger("Root").Error(message);

		}

		public void Fatal(LogMessage message)
		{
            
			log4net.LogManager.GetLogger("Root").Fatal(message);
		}

		public void Shutdown()
		{
			log4net.LogManager.Shutdown();
		}
	}
}
