/*
 * Holds the service checks, reachable by dependency or by id, with Start and Stop, notification,
 * asynchronous exception handling, and an error message built for the given check types.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public interface IServiceCheckManager : IDisposable
    {
        IServiceCheck this[ServiceCheckDependency dependency] { get; }
        IServiceCheck this[Guid id] { get; }
        IReadOnlyList<IServiceCheck> ServiceChecks { get; }
        void Notify(string message);
        Task ProcessException(Exception ex);
        void Start();
        void Stop();
        string GetPostStartupCheckErrorMessageAndLog(string callingService, params Type[] types);
    }
}
