/*
 * Implements IServiceCheckManager with no checks. Every lookup returns null, the check list is a
 * new empty list on each read, the startup error message is null, and the lifecycle and
 * notification methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class StubServiceCheckManager : IServiceCheckManager
    {
        public IServiceCheck this[ServiceCheckDependency dependency] => null;
        public IServiceCheck this[Guid id] => null;
        public void Dispose()
        {
        }

        public void Notify(string message)
        {
        }

        public Task ProcessException(Exception ex)
        {
            return Task.CompletedTask;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public IReadOnlyList<IServiceCheck> ServiceChecks => new List<IServiceCheck>();

        public string GetPostStartupCheckErrorMessageAndLog(string callingService, params Type[] types)
        {
            return null;
        }

    }
}
