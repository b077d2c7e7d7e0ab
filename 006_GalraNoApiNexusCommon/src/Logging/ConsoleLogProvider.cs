/*
 * Prints log messages to the console, filtered by a level that is read once from configuration in
 * the constructor. Each level method returns early unless its flag is set. Otherwise it sets the
 * console foreground colour and passes a level tag to the shared Log method. Log writes one
 * formatted line and, when an exception is attached, a second line for it. The colour is set on
 * the process-wide Console and stays as set after writing. Shutdown has nothing to release.
 */
using System;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.DateTimes;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Nexus.Common.Logging
{
    public class ConsoleLogProvider : ILogProvider
    {
        /// <summary>
        /// These flags are fixed when the instance is built, so a later change to the configured
        /// level has no effect on it.
        /// </summary>
        private readonly bool _isErrorEnabled;
        private readonly bool _isInfoEnabled;
        private readonly bool _isDebugEnabled;
        private readonly bool _isWarnEnabled;
        private readonly bool _isFatalEnabled;
        public ConsoleLogProvider(ILogConfigManager configManager)
        {
            // Each recognised level switches on itself and every more severe level, so Fatal is on
            // for all five. An unrecognised value leaves every level off, so nothing prints. A null
            // LogLevel throws here.
            switch (configManager.LogLevel.ToUpper())
            {
                case "ERROR":
                    _isErrorEnabled = true;
                    _isFatalEnabled = true;
                    break;
                case "INFO":
                    _isErrorEnabled = true;
                    _isInfoEnabled = true;
                    _isWarnEnabled = true;
                    _isFatalEnabled = true;
                    break;
                case "DEBUG":
                    _isErrorEnabled = true;
                    _isDebugEnabled = true;
                    _isInfoEnabled = true;
                    _isWarnEnabled = true;
                    _isFatalEnabled = true;
                    break;
                case "WARN":
                    _isErrorEnabled = true;
                    _isWarnEnabled = true;
                    _isFatalEnabled = true;
                    break;
                case "FATAL":
                    _isFatalEnabled = true;
                    break;
            }
        }
        public void Debug(LogMessage message)
        {
            if (!_isDebugEnabled)
                return;
            // The colour is set before the write so the whole line, and any exception line after
            // it, prints in cyan.
            Console.ForegroundColor = ConsoleColor.Cyan;
            Log("Debug", message);
        }
        public void Info(LogMessage message)
        {
            if (!_isInfoEnabled)
                return;
            Console.ForegroundColor = ConsoleColor.White;
            Log("Info", message);
        }
        public void Error(LogMessage message)
        {
            if (!_isErrorEnabled)
                return;
            Console.ForegroundColor = ConsoleColor.Red;
            Log("Error", message);
        }
        public void Warn(LogMessage message)
        {
            if (!_isWarnEnabled)
                return;
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            Log("Warn", message);
        }
        public void Fatal(LogMessage message)
        {
            if (!_isFatalEnabled)
                return;
            Console.ForegroundColor = ConsoleColor.DarkRed;
            Log("Fatal", message);
        }
        public void Shutdown()
        {
        }
        private static void Log(string type, LogMessage message)
        {
            // The line has three parts, each in square brackets and separated by " - ": a tag such
            // as Error, the message time as year-month-day and 24-hour time to the millisecond,
            // and the message text.
            Console.WriteLine($"[{type}] - [{message.Time:yyyy-MM-dd HH:mm:ss.fff}] - [{message.Message}]");
            if (message.Exception != null)
            {
                // Interpolating the exception uses its ToString, so its type, message and stack
                // trace are all printed.
                Console.WriteLine($"Exception: {message.Exception}");
            }
        }
    }
}
