/*
 * Runs one installation pass through a ProcessComponent from the factory and turns its outcome
 * into an InstallationErrorResult. BeginInstallation works synchronously and returns an already
 * completed task. On a Failure status it copies each logged InstallerError from the component's
 * state into the result's queue.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Errors;
using GalraNo.Api.Nexus.Common.Factories;
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.Providers
{
    public class InstallationErrorResult
    {
        public bool HasInstallationFailed { get; set; }

        public ConcurrentQueue<InstallerError> Exceptions { get; set; }

        /// <summary>
        /// BeginInstallation never sets this flag, so it stays false in results built there.
        /// </summary>
        public bool HasPatientAccessFailed { get; set; }

        public InstallationErrorResult()
        {
            // Created up front so readers can enumerate it without a null check; the concurrent
            // queue also allows several threads to enqueue.
            Exceptions = new ConcurrentQueue<InstallerError>();
        }
    }

    public class InstallProvider : IInstallProvider
    {
        private readonly IProcessComponentFactory _processComponentFactory;

        public InstallProvider(IProcessComponentFactory processComponentFactory)
        {
            _processComponentFactory = processComponentFactory;
        }
        public Task<InstallationErrorResult> BeginInstallation(InstallStepsContext installStepsContext, CancellationTokenSource cancellationTokenSource)
        {
            var installErrorResult = new InstallationErrorResult();
            // The same instance is executed and then read through State.Log, so the errors
            // reported belong to this run's component.
            ProcessComponent processComponent = _processComponentFactory.GenerateProcessComponent();
            var result = processComponent.Execute(installStepsContext, cancellationTokenSource);

            // Any status other than Failure leaves HasInstallationFailed false and the queue
            // empty.
            if (result.Status == OperationStatus.Failure)
            {
                installErrorResult.HasInstallationFailed = true;
                foreach (InstallerError error in processComponent.State.Log)
                {
                    installErrorResult.Exceptions.Enqueue(error);
                }
            }

            return Task.FromResult(installErrorResult);
        }
    }
}
