/*
 * Helpers around service checks: build a check from its type, wait until checks of the given types
 * pass, filter the enabled checks with a predicate, and trigger a job by id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;

namespace GalraNo.Api.Nexus.Common.ServiceChecks
{
    public interface IServiceCheckHelper
    {
        IServiceCheck GetParameterlessServiceCheck(Type serviceCheckType);

        bool WaitForAllChecksToPass(CancellationToken cancellationToken, int checkIntervalSeconds, params Type[] checkTypes);

        IEnumerable<IServiceCheck> AllEnabledChecksWhere(Func<IServiceCheck, bool> predicate, params Type[] checkTypes);

        void TriggerJob(Guid id);
    }
}
