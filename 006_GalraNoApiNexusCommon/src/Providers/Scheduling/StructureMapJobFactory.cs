/*
 * Lets Quartz create job instances through a StructureMap container, so jobs receive their
 * dependencies. Creation failures are rethrown as SchedulerException with the original error
 * inside. Returned jobs are disposed when they implement IDisposable.
 */
using StructureMap;
using Quartz;
using System;
using Quartz.Spi;

namespace GalraNo.Api.Nexus.Common.Providers.Scheduling
{
    public class StructureMapJobFactory : IJobFactory
    {
        private readonly IContainer _container;

        public StructureMapJobFactory(IContainer container)
        {
            _container = container;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            try
            {
                // Resolves the concrete job type recorded in the firing job's detail.
                return (IJob)_container.GetInstance(bundle.JobDetail.JobType);
            }
            catch (Exception ex)
            {
                throw new SchedulerException("Problem instantiating class", ex);
            }
        }

        public void ReturnJob(IJob job)
        {
            var disposable = job as IDisposable;
            disposable?.Dispose();
        }
    }
}
