/*
 * Specializes the inherited outbound port check for one fixed host: Execute hands that host and
 * two fixed numbers to a base-class Execute overload, which uses the injected dependencies.
 */
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class PlsrOutboundPortCheck : OutboundPortCheck
    {
        public PlsrOutboundPortCheck(
            IServiceCheckManager serviceCheckManager,
            IServiceCheckHelper serviceCheckHelper,
            GalraNo.Api.Common.Logger.ILogger logger,
            ITcpClientProvider tcpClientProvider)
            : base(serviceCheckManager, serviceCheckHelper, logger, tcpClientProvider)
        {
        }

        public override Task Execute()
        {
            // Changing the target means editing this line; the base overload defines what the
            // numbers mean.
            return Execute("plsr.gateway.example", 11000, 10000);
        }
    }
}
