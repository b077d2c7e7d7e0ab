/*
 * Lets Quartz create job instances through a Unity container, so jobs receive their dependencies.
 * Creation failures are rethrown as SchedulerException with the original error inside. Returned
 * jobs are disposed when they implement IDisposable.
 */
using System;
using Microsoft.Practices.Unity;
using Quartz;
using Quartz.Spi;

namespace GalraNo.Api.Nexus.Common.Providers.Scheduling
{
    public class UnityJobFactory : IJobFactory
    {
        private readonly IUnityContainer _container;

        public UnityJobFactory(IUnityContainer container)
        {
            _container = container;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            try
            {
                // Resolves the concrete job type recorded in the firing job's detail.
                return (IJob)_container.Resolve(bundle.JobDetail.JobType);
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
