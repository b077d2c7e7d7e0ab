/*
 * Builds a Logger that always writes through a FileLogProvider and also writes to the console when
 * a debugger is attached. Both providers share one LogConfigManager, so a path override reaches
 * each of them. Timestamps come from a ManagementApiCalibratedDateTimeSource, and every call
 * builds all of these objects afresh.
 */
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.DateTimes;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Common.Utils;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.Logging
{
    public class DefaultLoggerFactory
    {
        public Logger CreateLogger()
        {
            return CreateLogger(null);
        }

        public Logger CreateLogger(string logFilePath)
        {
            var logConfigManager = new LogConfigManager();
            // Null, empty or whitespace paths keep the configured file path.
            if (!string.IsNullOrWhiteSpace(logFilePath))
            {
                // Override the log file path with the one provided
                logConfigManager.LogFilePath = logFilePath;
            }

            // Set up the default logger
            var logProviders = new List<ILogProvider>
            {
                new FileLogProvider(logConfigManager)
            };
            // This is checked once per call, so attaching a debugger later does not add console
            // output to a logger that already exists.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Attach the console provider when debugging
                logProviders.Add(new ConsoleLogProvider(logConfigManager));
            }

            var envConfigManager = new EnvironmentConfigManager();
            var httpProvider = new HttpProvider();
            var dateTimeSource = new ManagementApiCalibratedDateTimeSource(envConfigManager, httpProvider);

            return new Logger(logProviders, new RequestContext(), dateTimeSource);
        }
    }
}
