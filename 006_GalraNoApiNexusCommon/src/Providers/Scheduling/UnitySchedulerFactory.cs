/*
 * Builds standard Quartz schedulers but gives each one the Unity job factory. Jobs run by these
 * schedulers are therefore created through the container rather than by Quartz's default factory.
 */
using Quartz;
using Quartz.Core;
using Quartz.Impl;

namespace GalraNo.Api.Nexus.Common.Providers.Scheduling
{
    public class UnitySchedulerFactory : StdSchedulerFactory
    {
        private readonly UnityJobFactory _jobFactory;

        public UnitySchedulerFactory(UnityJobFactory jobFactory)
        {
            _jobFactory = jobFactory;
        }

        protected override IScheduler Instantiate(QuartzSchedulerResources rsrcs, QuartzScheduler qs)
        {
            var scheduler = base.Instantiate(rsrcs, qs);

            scheduler.JobFactory = _jobFactory;
            return scheduler;
        }
    }
}
