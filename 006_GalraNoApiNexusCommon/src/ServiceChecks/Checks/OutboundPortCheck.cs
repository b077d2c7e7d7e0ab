/*
 * Base for checks that test whether a TCP connection to a host and port opens within a timeout.
 * Execute runs on a thread-pool task and returns without connecting when CanPerformCheck fails,
 * including whenever InternetCheck is not successful. Otherwise it creates a client, waits for the
 * connect and reports success, failure or a caught exception as an error. The client is closed
 * afterwards in every case.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using ILogger = GalraNo.Api.Common.Logger.ILogger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Checks;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public abstract class OutboundPortCheck : ServiceCheck
    {
        private ITcpClientProvider _tcpClientProvider;

        protected OutboundPortCheck(
            IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger, 
            ITcpClientProvider tcpClientProvider) : base(serviceCheckManager, serviceCheckHelper, logger)
        {
            _tcpClientProvider = tcpClientProvider;
        }

        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => new[]
        {
            new ServiceCheckDependency(typeof(InternetCheck), null) // There is no point checking anything if the internet is down
        };
        public override bool IsConfigurationValid => true;
        public override int ErrorInterval => 30;
        public override void ProcessException(Exception exception)
        {
            //  Exception has already been logged. We do not know whether to treat this as an error or not
        }
        protected override void Dispose(bool disposing)
        {
            if (_tcpClientProvider != null)
            {
                _tcpClientProvider.Dispose();
                // The field is cleared so a repeated Dispose does nothing; the disposing flag is
                // not consulted.
                _tcpClientProvider = null;
            }
        }
        protected Task Execute(string host, int portNumber, int millisecondsTimeout)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The finally block below still runs and closes the client even when the check
                    // is skipped.
                    if (!CanPerformCheck())
                        return;
                    _tcpClientProvider.CreateTcpClient();
                    // Wait returns false on timeout and leaves the connect attempt running. A
                    // faulted connect makes Wait throw an AggregateException, which the catch
                    // below handles.
                    if (_tcpClientProvider.ConnectAsync(host, portNumber).Wait(millisecondsTimeout))
                    {
                        ReportSuccess($"Outbound port check succeeded for '{host}:{portNumber}'");
                        return;
                    }
                    ReportError($"Outbound port check failed for '{host}:{portNumber}'");
                }
                catch (Exception ex)
                {
                    ReportError($"Failed to complete outbound port check for '{host}:{portNumber}'", ex);
                }
                finally
                {
                    try
                    {
                        // Close errors are swallowed so they cannot fault the returned task or
                        // hide the reported result.
                        _tcpClientProvider.CloseTcpClient();
                    }
                    catch (Exception)
                    {
                        // Intentionally left empty.
                    }
                }
            });
        }
    }
}
