/*
 * Shared base for checks that need at least one free TCP port in a configured range. Derived
 * constructors set PortRange, usually from ParsePortRangeText with a fallback, and their Execute
 * calls InternalExecute. InternalExecute collects the ports of active TCP listeners and reports
 * success as soon as one port in the range is not among them. The check depends on InternetCheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public abstract class InboundPortCheck : ServiceCheck
    {
        private readonly IIPGlobalPropertiesProvider _ipGlobalPropertiesProvider;
        protected InboundPortCheck(IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger, IIPGlobalPropertiesProvider ipGlobalPropertiesProvider) 
            : base(serviceCheckManager, serviceCheckHelper, logger)
        {
            _ipGlobalPropertiesProvider = ipGlobalPropertiesProvider;
        }

        /// <summary>
        /// Only derived classes can set the range, and only this class reads it.
        /// </summary>
        protected PortNumbers PortRange { private get; set; }
        /// <summary>
        /// Rejects the 0-0 range that derived constructors set after a failure.
        /// </summary>
        public override bool IsConfigurationValid => PortRange.Low <= PortRange.High && PortRange.Low > 0;
        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => new[]
        {
            new ServiceCheckDependency(typeof(InternetCheck), null)
        };
        public override int ErrorInterval => 10;
        public override void ProcessException(Exception exception)
        {
        }
        protected override void Dispose(bool disposing)
        {
        }

        protected Task InternalExecute()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!CanPerformCheck())
                        return;

                    var activeListeners = _ipGlobalPropertiesProvider.GetActiveTcpListeners().Select(p => p.Port).ToHashSet();
                    // Example for 11070-11089: if 11070 to 11088 are listening and 11089 is not,
                    // the loop reaches 11089 and reports success. If all 20 ports are listening,
                    // the loop ends and an error is reported.
                    for (var port = PortRange.Low; port <= PortRange.High; port++)
                    {
                        if (activeListeners.Contains(port))
                            continue;

                        ReportSuccess($"Inbound port check succeeded for '{PortRange.Low} - {PortRange.High}'");
                        return;
                    }

                    ReportError($"Inbound port check failed for '{PortRange.Low} - {PortRange.High}'");
                }
                catch (Exception exception)
                {
                    ReportError($"Failed to complete inbound port check for '{PortRange.Low} - {PortRange.High}'", exception);
                }
            });
        }

        /// <summary>
        /// Returns null for any text it cannot use, after logging why, so the caller can substitute
        /// its default range.
        /// </summary>
        protected PortNumbers ParsePortRangeText(string portRangeText)
        {
            if (string.IsNullOrWhiteSpace(portRangeText))
            {
                LogInfo("Empty port range");
                return null;
            }

            // Empty pieces are dropped, so "11050--11069" still yields two values, while "11050"
            // or "1-2-3" fail the count test below.
            var ranges = portRangeText.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            if (ranges.Length != 2)
            {
                LogInfo("Invalid number of values in port range");
                return null;
            }

            var firstParsed = int.TryParse(ranges[0].Trim(), out var first);
            var secondParsed = int.TryParse(ranges[1].Trim(), out var second);
            if (!firstParsed || !secondParsed)
            {
                LogInfo("Could not parse value in port range");
                return null;
            }

            // Equal values are accepted and give a single-port range.
            if (first > second)
            {
                LogInfo("Incorrect order of port range values");
                return null;
            }

            return new PortNumbers(first, second);
        }

        /// <summary>
        /// Immutable pair of inclusive bounds.
        /// </summary>
        protected class PortNumbers
        {
            public PortNumbers(int low, int high)
            {
                Low = low;
                High = high;
            }

            public int Low { get; }
            public int High { get; }
        }
    }
}
