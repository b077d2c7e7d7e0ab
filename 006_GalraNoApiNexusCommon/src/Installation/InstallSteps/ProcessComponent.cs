/*
 * Runs an ordered list of steps against one shared InstallStepsContext, reporting progress and
 * logging each step, and rolls back when a step fails, throws or is cancelled.
 * DeploymentProcessState carries a status and an error log back from each step and from the whole
 * run. On install failure, Revert walks backward from the failed step. On uninstall, it walks
 * forward through every step calling its Revert. AlreadyInstalled or AlreadyUninstalled ends the
 * run early.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Errors;
using GalraNo.Api.Nexus.Common.Exceptions;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class DeploymentProcessState
    {
        public DeploymentProcessState()
        {
            Log = new List<InstallerError>();
        }

        public OperationStatus Status { get; set; }
        public List<InstallerError> Log { get; set; }
    }

    public class ProcessComponent
    {
        private readonly IProgress<ProgressReporting> _progress;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds the index of the step being executed or reverted, and a rollback after a failure
        /// starts from it.
        /// </summary>
        public int CurrentProcessIndex { get; set; }
        /// <summary>
        /// State is created once in the constructor and Execute does not reset it, so a reused
        /// instance keeps earlier log entries and status.
        /// </summary>
        public DeploymentProcessState State { get; set; }
        public List<IProcessComponent> Components { get; set; }
        
        public ProcessComponent(IProgress<ProgressReporting> progress, ILogger logger)
        {
            _progress = progress;
            _logger = logger;

            State = new DeploymentProcessState();
            CurrentProcessIndex = 0;
            Components = new List<IProcessComponent>();
        }

        public virtual DeploymentProcessState Execute(InstallStepsContext installStepsContext, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                CurrentProcessIndex = 0;

                while (CurrentProcessIndex < Components.Count)
                {
                    // Cancellation is checked before each step, so a cancel between steps becomes
                    // an OperationCanceledException, which the catch below turns into a rollback.
                    if (cancellationTokenSource.IsCancellationRequested)
                        cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    IProcessComponent processStep = Components[CurrentProcessIndex];

                    if (_progress != null)
                    {
                        // Uses integer percentages: with 7 steps, 100 / 7 is 14, so index 3
                        // reports 42 and the last index reports 100.
                        int progress = CurrentProcessIndex == Components.Count - 1 ? 100 : 100 / Components.Count *CurrentProcessIndex;
                        _progress.Report(
                            new ProgressReporting(progress, processStep.InstallMessage, installStepsContext.Service.ServiceType));
                        processStep.Progress = progress;
                    }

                    _logger.Info($"Executing {processStep} for service {installStepsContext.Service}");
                    
                    var result = processStep.Execute(installStepsContext, cancellationTokenSource.Token);

                    switch (result.Status)
                    {
                        // The index is not advanced, so Revert starts with the failing step itself
                        // and moves back to index 0.
                        case OperationStatus.Failure:
                            State.Status = OperationStatus.Failure;
                            State.Log.AddRange(result.Log);
                            cancellationTokenSource.Cancel();
                            return Revert(installStepsContext).Result;
                        // Skips the remaining steps and returns a fresh state rather than State.
                        case OperationStatus.AlreadyInstalled:
                            return new DeploymentProcessState();
                        default:
                            CurrentProcessIndex++;
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return Revert(installStepsContext).Result;
            }
            catch (Exception exception)
            {
                List<Exception> exceptions = new List<Exception>();

                cancellationTokenSource.Cancel();

                // Failures from blocking waits, such as ExtractPackagesStep's, arrive as an
                // AggregateException. It is flattened, and entries whose exact type is
                // TaskCanceledException are dropped, so only the other errors are logged.
                if (exception is AggregateException aggregateException)
                {
                    foreach (var innerException in aggregateException.Flatten().InnerExceptions)
                    {
                        if (typeof(TaskCanceledException) != innerException.GetType())
                        {
                            exceptions.Add(innerException);
                        }
                    }
                }
                else
                {
                    exceptions.Add(exception);
                }

                // Adds one log entry per kept exception; Details appends the inner exception's
                // message when there is one.
                foreach (var ex in exceptions)
                {
                    State.Log.Add(new InstallerError
                        {
                            Message = $"Error occurred while attempting to install {installStepsContext.Service}",
                            Details = ex.Message + ex.InnerException?.Message,
                            Exception = ex
                        });
                }
                
                return Revert(installStepsContext).Result;
            }

            return State;
        }

        /// <summary>
        /// The method has no await, so it completes synchronously and the Result calls in Execute
        /// return at once. An exception from any step's Revert is caught below and logged rather
        /// than rethrown.
        /// </summary>
        public virtual async Task<DeploymentProcessState> Revert(InstallStepsContext installStepsContext)
        {
            List<InstallerError> installerErrors = new List<InstallerError>();

            try
            {
                // In uninstall mode the same list is walked forward from index 0, not backward,
                // and Status is left unchanged.
                if (installStepsContext.IsUninstall)
                {
                    CurrentProcessIndex = 0;
                    while (CurrentProcessIndex < Components.Count)
                    {
                        int progress = CurrentProcessIndex == Components.Count - 1 ? 100 : 100 / Components.Count * CurrentProcessIndex;
                        IProcessComponent processStep = Components[CurrentProcessIndex];

                        _progress?.Report(new ProgressReporting(progress, processStep.UninstallMessage, installStepsContext.Service.ServiceType));
                        // ReportServiceIsAlreadyInstalledStep returns AlreadyUninstalled when no
                        // installed service was found, which ends the uninstall early.
                        if (processStep.Revert(installStepsContext).Status == OperationStatus.AlreadyUninstalled)
                            return State;

                        CurrentProcessIndex++;
                    }

                    return State;
                }

                // Rolls back a failed install from CurrentProcessIndex down to 0, marking the run
                // failed even when the cancel came from outside.
                while (CurrentProcessIndex >= 0)
                {
                    State.Status = OperationStatus.Failure;
                    IProcessComponent processStep = Components[CurrentProcessIndex];
                    int progress = CurrentProcessIndex == Components.Count - 1 ? 100 : 100 / Components.Count * CurrentProcessIndex;

                    _progress?.Report(new ProgressReporting(progress, processStep.UninstallMessage, installStepsContext.Service.ServiceType));

                    if (processStep.Revert(installStepsContext).Status == OperationStatus.AlreadyUninstalled)
                        return State;

                    CurrentProcessIndex--;
                }

                return State;
            }
            catch (Exception exception)
            {
                HandleRollBackExceptions(exception, installerErrors, installStepsContext.Service.ServiceName);

                State.Log.AddRange(installerErrors);
                State.Status = OperationStatus.Failure;
                return State;
            }
        }

        /// <summary>
        /// An InstallerException contributes its own error list, and any other exception becomes
        /// one error that names the service.
        /// </summary>
        private void HandleRollBackExceptions(Exception exception, List<InstallerError> installerErrors, string serviceName)
        {
            if (exception is InstallerException ie)
            {
                installerErrors.AddRange(ie.Errors);
            }
            else
            {
                installerErrors.Add(new InstallerError {Message = "Error occurred while rolling back " + serviceName, Details = exception.Message, Exception = exception});
            }
        }
    }
}
