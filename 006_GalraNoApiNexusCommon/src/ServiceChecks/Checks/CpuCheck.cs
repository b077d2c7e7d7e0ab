/*
 * Samples total processor time through a performance counter and reports only outcomes that have
 * held across consecutive runs for at least DurationSeconds. ProcessResult compares each outcome
 * with _lastCheckResult: a change restarts the wait in _nextToggleTime, and a repeat reports once
 * that time has passed, then again on every later run with the same outcome. The counter is
 * created lazily on the first run and released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class CpuCheck : ServiceCheck
    {
        private DateTime? _nextToggleTime;
        private IPerformanceCounterProvider _performanceCounterProvider;
        private bool? _lastCheckResult;
        public CpuCheck(IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger, IPerformanceCounterProvider performanceCounterProvider)
            : base(serviceCheckManager, serviceCheckHelper, logger)
        {
            _performanceCounterProvider = performanceCounterProvider;
            MaximumCpuPercent = 95f;
            DurationSeconds = 60;
        }

        public float MaximumCpuPercent { get; set; }
        public int DurationSeconds { get; set; }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => null;
        public override bool IsConfigurationValid => MaximumCpuPercent > 0 && DurationSeconds > 0;
        public override int ErrorInterval => 15;

        public override async Task Execute()
        {
            bool? result = null;
            try
            {
                if (!CanPerformCheck())
                    return;

                await InitializePerformanceCounter();
                var cpuValue = await _performanceCounterProvider.NextValueAsync();
                // Strictly below: a reading of exactly 95.0 with the default limit counts as too
                // high.
                result = cpuValue < MaximumCpuPercent;
                ProcessResult(result.Value);
            }
            catch (Exception exception)
            {
                ReportError("Failed to complete CPU usage check", exception);
            }
            finally
            {
                // Runs on every path, so a skipped or failed run stores null and the next reading
                // starts a new wait.
                _lastCheckResult = result;
            }
        }

        private async Task InitializePerformanceCounter()
        {
            if (_performanceCounterProvider.IsCounterCreated)
                return;

            _performanceCounterProvider.CreateCounter("Processor", "% Processor Time", "_Total");

            // First call always returns 0 for % Processor Time counter
            await _performanceCounterProvider.NextValueAsync();
        }

        private void ProcessResult(bool result)
        {
            // Example with the 60 second default: a first reading of 30% differs from null, so the
            // wait is set to now plus 60 s and nothing is reported. Later readings below the limit
            // report success only once those 60 s have passed, and a reading at or above the limit
            // in between restarts the wait.
            if (_lastCheckResult != result)
            {
                _nextToggleTime = DateTime.UtcNow + new TimeSpan(0, 0, 0, DurationSeconds);
                return;
            }

            if (_nextToggleTime.HasValue && DateTime.UtcNow < _nextToggleTime)
                return;

            if (result)
                ReportSuccess($"CPU usage is below {MaximumCpuPercent:F1}%");
            else
                ReportError($"CPU usage is at or above {MaximumCpuPercent:F1}%");
        }

        public override void ProcessException(Exception exception)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (_performanceCounterProvider != null)
            {
                _performanceCounterProvider.Dispose();
                _performanceCounterProvider = null;
            }
        }
    }
}
