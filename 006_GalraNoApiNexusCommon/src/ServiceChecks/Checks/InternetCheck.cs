/*
 * Reports success or error according to whether the network list manager provider says the machine
 * is connected to the internet. The inbound port checks and the management API check list this
 * type as their dependency. It has no dependencies of its own and needs no configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class InternetCheck : ServiceCheck
    {
        private readonly INetworkListManagerProvider _networkListManagerProvider;

        public InternetCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , INetworkListManagerProvider networkListManagerProvider)
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger)
        {
            _networkListManagerProvider = networkListManagerProvider;
        }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => null;
        public override bool IsConfigurationValid => true;
        public override int ErrorInterval => 30;
        public override Task Execute()
        {
            // Runs on a thread-pool task; a failure while querying the provider is reported as an
            // error instead of faulting the task.
            return Task.Run(() =>
            {
                try
                {
                    if (!CanPerformCheck())
                        return;

                    if (_networkListManagerProvider.IsConnectedToInternet)
                        ReportSuccess("Internet is available");
                    else
                        ReportError("Internet is not available");
                }
                catch (Exception exception)
                {
                    ReportError("Failed to complete internet access check", exception);
                }
            });
        }

        /// <summary>
        /// Exceptions seen elsewhere never trigger this check early.
        /// </summary>
        public override void ProcessException(Exception exception)
        {
        }

        protected override void Dispose(bool disposing)
        {
            //Do nothing here.
        }
    }
}
