/*
 * Wraps a Quartz IScheduler to start and stop it and to run jobs that repeat forever at a fixed
 * interval. Each job is keyed by a Guid, which EndScheduledJob uses to delete it.
 */
using System;
using System.Collections.Generic;
using Quartz;

namespace GalraNo.Api.Nexus.Common.Providers.Scheduling
{
    public class ScheduleProvider : IScheduleProvider
    {
        private readonly IScheduler _scheduler;

        public ScheduleProvider(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public void Start()
        {
            if (!_scheduler.IsStarted)
            {
                _scheduler.Start();
            }
        }

        public void Stop()
        {
            if (_scheduler.IsStarted)
            {
                // Passing true makes the shutdown wait for running jobs to finish.
                _scheduler.Shutdown(true);
            }
        }

        /// <summary>
        /// The job key is the Guid's string form, so the same id later finds this job. The data
        /// object is stored under "data" in the job data map for the job to read. The trigger fires
        /// at once, then every repeatInterval, and uses Quartz's ignore-misfires policy.
        /// </summary>
        public void CreateScheduledJob<TJob, TData>(TData data, TimeSpan repeatInterval, Guid id) where TJob : IJob
        {
            var jobDataMap = new JobDataMap(new Dictionary<string, object> { {"data", data} });

            var job = JobBuilder.Create<TJob>()
                .WithIdentity(new JobKey(id.ToString()))
                .SetJobData(jobDataMap)
                .Build();

            var trigger = TriggerBuilder.Create()
                .StartNow()
                .WithSimpleSchedule(t => t
                    .WithInterval(repeatInterval)
                    .RepeatForever()
                    .WithMisfireHandlingInstructionIgnoreMisfires())
                .Build();

            ScheduleJob(job, trigger);
        }

        public void EndScheduledJob(Guid id)
        {
            // After a shutdown there is no scheduler to delete from, so the call does nothing.
            if (!_scheduler.IsShutdown)
            {
                _scheduler.DeleteJob(new JobKey(id.ToString()));
            }
        }

        public void ScheduleJob(IJobDetail job, ITrigger trigger)
        {
            // A job whose key already exists is left alone. Calling CreateScheduledJob twice with
            // the same id keeps the first job and its interval. Result blocks until the async
            // existence check completes.
            if (!(_scheduler.CheckExists(job.Key).Result))
            {
                _scheduler.ScheduleJob(job, trigger);
            }
        }
    }
}
