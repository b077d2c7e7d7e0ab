/*
 * Runs one service check as a Quartz job and adjusts its schedule from the result. The job key's
 * name holds the check's Guid, which is used for every manager lookup. After execution the trigger
 * is replaced when needed, so a failing check repeats at its error interval and a recovered one
 * returns to its regular interval. Concurrent runs of the same job are disallowed.
 */
using System;
using System.Threading.Tasks;

using Quartz;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    [DisallowConcurrentExecution]
    public class ServiceCheckJob : IJob
    {
        private readonly IServiceCheckManager _checkManager;

        public ServiceCheckJob(IServiceCheckManager checkManager)
        {
            _checkManager = checkManager;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            var checkId = new Guid(context.JobDetail.Key.Name);
            await _checkManager[checkId].Execute();

            int regularInterval = _checkManager[checkId].Interval;
            int errorInterval = _checkManager[checkId].ErrorInterval;
            // Rescheduling happens only when the error interval is shorter; otherwise the existing
            // trigger is left unchanged.
            if (regularInterval > errorInterval)
            {
                DateTimeOffset? nextFireTime = context.Trigger.GetNextFireTimeUtc();

                ////
                // Check Success
                if (_checkManager[checkId].CheckState != State.Error
                    && nextFireTime <= DateTimeOffset.UtcNow.AddSeconds(errorInterval))
                {
                    await RescheduleJob(context.Scheduler, context.Trigger.Key, regularInterval);
                }

                ////
                // Check Failure
                else if (_checkManager[checkId].CheckState == State.Error
                    && (!nextFireTime.HasValue || nextFireTime > DateTimeOffset.UtcNow.AddSeconds(errorInterval)))
                {
                    await RescheduleJob(context.Scheduler, context.Trigger.Key, errorInterval);
                }
            }
        }

        private async Task RescheduleJob(IScheduler scheduler, TriggerKey key, int interval)
        {
            ITrigger newTrigger = TriggerBuilder.Create().WithIdentity(key).StartAt(DateTimeOffset.UtcNow.AddSeconds(interval)).WithSimpleSchedule(s =>
            {
                s.WithIntervalInSeconds(interval).RepeatForever().WithMisfireHandlingInstructionIgnoreMisfires();
            }).Build();
            await scheduler.RescheduleJob(key, newTrigger);
        }
    }
}
