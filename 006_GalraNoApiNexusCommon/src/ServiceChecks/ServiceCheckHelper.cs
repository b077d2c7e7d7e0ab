/*
 * Looks up parameterless service checks by type through the manager, then waits on them or filters
 * them. Checks that do not start immediately and are still uninitialized get their Quartz job
 * fired at once. Because of this, waiting or filtering does not depend on their first scheduled
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Practices.ObjectBuilder2;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using Quartz;

namespace GalraNo.Api.Nexus.Common.ServiceChecks
{
    public class ServiceCheckHelper : IServiceCheckHelper
    {
        private readonly IServiceCheckManager _serviceCheckManager;
        private readonly IScheduler _scheduler;

        public ServiceCheckHelper(IServiceCheckManager serviceCheckManager, IScheduler scheduler)
        {
            _serviceCheckManager = serviceCheckManager;
            _scheduler = scheduler;
        }

        public IServiceCheck GetParameterlessServiceCheck(Type serviceCheckType)
        {
            return _serviceCheckManager[new ServiceCheckDependency(serviceCheckType, null)];
        }

        public bool WaitForAllChecksToPass(CancellationToken cancellationToken,
            int checkIntervalSeconds,
            params Type[] checkTypes)
        {
            // Types with no registered check are dropped, so they never block the wait. Disabled
            // checks are kept, but the loop ignores them.
            var checks = checkTypes.Select(GetParameterlessServiceCheck).Where(check => check != null).ToList();
            checks.Where(c => !c.StartImmediately
                                             && c.CheckState == State.Uninitialized)
                                 .ForEach(c => TriggerJob(c.Id));
            while (!cancellationToken.IsCancellationRequested)
            {
                if (checks.Any(c => c.Enabled && c.CheckState != State.Success))
                {
                    // Sleeps in one-second steps so cancellation is noticed within about a second.
                    // For example, 5 rechecks roughly every five seconds, while 0 or less loops
                    // without sleeping.
                    for (int i = 0; i < checkIntervalSeconds && !cancellationToken.IsCancellationRequested; i++)
                    {
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    return true;
                }
            }
            // False means cancellation came before every enabled check reached Success.
            return false;
        }

        public IEnumerable<IServiceCheck> AllEnabledChecksWhere(Func<IServiceCheck, bool> predicate, params Type[] checkTypes)
        {
            // Unlike the wait above, disabled checks are dropped here before jobs are triggered or
            // the predicate is applied.
            var checks = checkTypes.Select(GetParameterlessServiceCheck).Where(check => check != null && check.Enabled).ToList();
            checks.Where(c => !c.StartImmediately
                                             && c.CheckState == State.Uninitialized)
                                 .ForEach(c => TriggerJob(c.Id));
            return checks.Where(predicate);
        }

        public void TriggerJob(Guid id)
        {
            // Nothing is triggered when the scheduler is shut down or holds no job keyed by the
            // check's Guid string. The remaining calls block on the scheduler's tasks.
            if (_scheduler.IsShutdown)
            {
                return;
            }
            var key = new JobKey(id.ToString());
            if (!_scheduler.CheckExists(key).Result)
            {
                return;
            }
            _scheduler.TriggerJob(key).Wait();
        }
    }
}
