using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.DateTimes;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    /// <summary>
    /// The program's logger: the common logger over one file log, written to the LogFilePath
    /// setting taken from the program's folder (logs\service.log lands in the Logs folder the
    /// screens open). It wraps the common logger rather than deriving from it, so that this ILogger
    /// is the one the container's name convention pairs it with.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly Lazy<ILogProvider> s_FileLogProvider = new Lazy<ILogProvider>(() =>
        {
            var configManager = new LogConfigManager();
            configManager.LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configManager.LogFilePath);
            return new FileLogProvider(configManager);
        });

        private readonly GalraNo.Api.Common.Logger.Logger _logger;

        public Logger(IDateTimeSource dateTimeSource)
        {
            _logger = new GalraNo.Api.Common.Logger.Logger(new[] { s_FileLogProvider.Value }, new RequestContext(), dateTimeSource);
        }

        public void Debug(string message) => _logger.Debug(message);

        public void Info(string message) => _logger.Info(message);

        public void Warn(string message) => _logger.Warn(message);

        public void Error(string message) => _logger.Error(message);

        public void Error(Exception ex) => _logger.Error(ex);

        public void Error(string message, Exception ex) => _logger.Error(message, ex);

        public void Fatal(string message) => _logger.Fatal(message);

        public void Fatal(Exception ex) => _logger.Fatal(ex);

        public void Shutdown() => _logger.Shutdown();

        public void SetLogLevel(Level logLevel)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Threshold = logLevel;
            hierarchy.Root.Level = logLevel;
            foreach (var appender in hierarchy.Root.Appenders)
            {
                if (appender is AppenderSkeleton skeleton)
                    skeleton.Threshold = logLevel;
            }
        }
    }
}
