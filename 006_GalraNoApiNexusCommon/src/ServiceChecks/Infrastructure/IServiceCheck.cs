/*
 * One health check: an id, a run interval and a separate error interval, enable and start flags, a
 * read-only check state and a settable notification state, and the checks it depends on. Execute
 * runs it and ProcessException takes a failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public interface IServiceCheck : IDisposable
    {
        Guid Id { get; set; }
        int Interval { get; set; }
        bool Enabled { get; set; }
        bool StartImmediately { get; set; }
        State CheckState { get; }
        State NotificationState { get; set; }
        int ErrorInterval { get; }
        IReadOnlyCollection<ServiceCheckDependency> Dependencies { get; }
        bool IsConfigurationValid { get; }
        Task Execute();
        void ProcessException(Exception exception);
    }
}
