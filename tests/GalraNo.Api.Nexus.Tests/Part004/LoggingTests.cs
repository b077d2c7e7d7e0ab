/*
 * Tests three logging paths. The first is ApiLogger writing through a FileLogProvider at a
 * configured level. The second is ConsoleLogger and NullLogger writing to Console.Out. The third
 * is the Nexus common ConsoleLogProvider filtering by level. Level and file path are set on
 * LogConfigManager, so each test clears them in finally. Console output is captured by swapping
 * Console.Out for a StringWriter and restoring the original writer. FixedClock pins the time so
 * the timestamp of each file line can be matched exactly.
 */
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.DateTimes;
using GalraNo.Api.Common.Logger;
using Xunit;
using ApiLogger = GalraNo.Api.Common.Logger.Logger;

namespace GalraNo.Api.Nexus.Tests.Part004
{
    // log4net's root and LogConfigManager's overrides are process-wide: tests that configure them share this collection.
    [Collection("log4net")]
    public class LoggingTests
    {
        private class FixedClock : IDateTimeSource
        {
            /// <summary>
            /// A fixed instant lets the test match the timestamp at the start of each file line.
            /// </summary>
            public DateTime GetUtcTime() => new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        }

        /// <summary>
        /// INFO drops the Debug line, DEBUG keeps it, and an unrecognised level still lets Debug
        /// through.
        /// </summary>
        [Theory]
        [InlineData("INFO", false)]
        [InlineData("DEBUG", true)]
        [InlineData("no-such-level", true)]
        public void LogsToAFileAtTheConfiguredLevel(string level, bool debugWritten)
        {
            var folder = Directory.CreateTempSubdirectory("part004-log").FullName;
            var config = new LogConfigManager { LogLevel = level, LogFilePath = Path.Combine(folder, "service.log") };
            try
            {
                // The request id "req-1" shows up as the third bracketed field of every line.
                var logger = new ApiLogger(new[] { new FileLogProvider(config) }, new RequestContext { Id = "req-1" }, new FixedClock());
                logger.Debug("checking");
                logger.Info("installed");
                logger.Error("failed", new InvalidOperationException("no service"));
                // log4net's shutdown flushes and closes its appenders, so the file is complete and
                // released before it is read and the folder deleted.
                logger.Shutdown();

                var text = File.ReadAllText(Path.Combine(folder, "service.log"));
                // The line layout is time, level, request id, message and exception; the empty
                // last bracket means no exception.
                Assert.Contains("[2024-01-02 03:04:05.000] [INFO] [req-1] [installed] []", text);
                // The exception is written as its ToString, type name first and then message.
                Assert.Contains("[ERROR] [req-1] [failed] [System.InvalidOperationException: no service", text);
                Assert.Equal(debugWritten, text.Contains("[DEBUG] [req-1] [checking]"));
            }
            finally
            {
                // The overrides are process-wide, so they are cleared for later tests in the
                // collection.
                config.LogLevel = null;
                config.LogFilePath = null;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TheConsoleLoggerWritesEachMessageAndTheNullLoggerNothing()
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                ILogger nothing = new NullLogger();
                // NullLogger runs first, so an empty capture proves it wrote nothing.
                nothing.Error("dropped", new Exception("dropped"));
                Assert.DoesNotContain("dropped", output.ToString());

                ILogger console = new ConsoleLogger();
                console.Info("installed");
                console.Warn("slow");
                console.Error("failed", new InvalidOperationException("no service"));
            }
            finally
            {
                Console.SetOut(original);
            }

            // The captured text is read after Console.Out is restored, so the asserts' own output
            // cannot mix in.
            var text = output.ToString();
            Assert.Contains("Info: installed", text);
            Assert.Contains("Warn: slow", text);
            // ConsoleLogger puts the exception on the line after its message.
            Assert.Contains("failed" + Environment.NewLine + "System.InvalidOperationException: no service", text);
        }

        /// <summary>
        /// Each row expects the configured level and every more severe one, e.g. WARN prints Warn,
        /// Error and Fatal.
        /// </summary>
        [Theory]
        [InlineData("DEBUG", "Debug Info Warn Error Fatal")]
        [InlineData("WARN", "Warn Error Fatal")]
        [InlineData("FATAL", "Fatal")]
        public void TheCommonConsoleProviderWritesTheConfiguredLevelAndTheMoreSevereOnes(string level, string written)
        {
            var config = new LogConfigManager { LogLevel = level };
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                var provider = new GalraNo.Api.Nexus.Common.Logging.ConsoleLogProvider(config);
                // Each delegate's Method.Name, such as "Warn", is put into its message, so the
                // output shows which call wrote it.
                foreach (var log in new Action<LogMessage>[] { provider.Debug, provider.Info, provider.Warn, provider.Error, provider.Fatal })
                    log(new LogMessage { Message = "level-" + log.Method.Name });
            }
            finally
            {
                Console.SetOut(original);
                config.LogLevel = null;
            }

            // Filtering the fixed names array keeps severity order, so the joined result compares
            // directly with the row's text.
            var printed = new[] { "Debug", "Info", "Warn", "Error", "Fatal" }.Where(name => output.ToString().Contains("[level-" + name + "]"));
            Assert.Equal(written, string.Join(" ", printed));
        }
    }
}
