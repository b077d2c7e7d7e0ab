/*
 * Wraps the common logging library in a lazily created, process-wide singleton. The first
 * GetInstance call builds the common logger with a file provider, a request context and a date
 * source, and every later call returns that same object. Debug, Info and Error pass the message
 * straight through.
 */
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.DateTimes;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Common.Utils;

namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Logging
{
    /// <summary>
    /// The security helper's single logger; it forwards to the common file logger, which writes
    /// where the LogFilePath setting points.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Lazy defaults to thread-safe creation, so concurrent first calls still build only one
        /// Logger.
        /// </summary>
        private static readonly Lazy<Logger> s_Instance = new Lazy<Logger>(() => new Logger());
        private readonly ILogger m_Logger;

        private Logger()
        {
            m_Logger = new GalraNo.Api.Common.Logger.Logger(
                new List<ILogProvider> { new FileLogProvider(new LogConfigManager()) },
                new RequestContext(),
                new ManagementApiCalibratedDateTimeSource(new EnvironmentConfigManager(), new HttpProvider()));
        }

        public static Logger GetInstance()
        {
            return s_Instance.Value;
        }

        public void Debug(string message)
        {
            m_Logger.Debug(message);
        }

        public void Info(string message)
        {
            m_Logger.Info(message);
        }

        public void Error(string message)
        {
            m_Logger.Error(message);
        }
    }
}
