/*
 * Base for service checks: it holds scheduling settings and the current state, and turns results
 * reported by subclasses into log entries. A subclass's Execute calls CanPerformCheck, which
 * requires the check to be enabled and validly configured, with every dependency resolved through
 * the manager in Success. The subclass then reports Success, Warning or Error. An identical result
 * within an hour of the last logged one is dropped, and every log line is prefixed with the
 * concrete class name. A change of state triggers the dependent checks that are enabled but not
 * yet successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using ILogger = GalraNo.Api.Common.Logger.ILogger;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public abstract class ServiceCheck : IServiceCheck, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IServiceCheckManager _serviceCheckManager;
        private readonly IServiceCheckHelper _serviceCheckHelper;

        private string _checkMessage;
        private string _checkExceptionMessage;
        /// <summary>
        /// Until this UTC time an identical result is not logged again; its default of MinValue
        /// lets the first report through.
        /// </summary>
        private DateTime _repeatLogTime;

        public abstract int ErrorInterval { get; }

        protected ServiceCheck(IServiceCheckManager serviceCheckManager, IServiceCheckHelper serviceCheckHelper, ILogger logger)
        {
            _serviceCheckManager = serviceCheckManager;
            _serviceCheckHelper = serviceCheckHelper;
            _logger = logger;
        }
        public Guid Id { get; set; }
        public int Interval { get; set; }
        public bool Enabled { get; set; }
        public bool StartImmediately { get; set; }
        public State CheckState { get; protected set; }
        public State NotificationState { get; set; }
        /// <summary>
        /// The message of the last reported result; null before the first report.
        /// </summary>
        public string CheckMessage => _checkMessage;
        public abstract IReadOnlyCollection<ServiceCheckDependency> Dependencies { get; }
        public abstract bool IsConfigurationValid { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public abstract Task Execute();
        public abstract void ProcessException(Exception exception);
        protected abstract void Dispose(bool disposing);

        protected bool CanPerformCheck()
        {
            return Enabled &&
                   IsConfigurationValid &&
                   AllDependenciesAreSuccessful();
        }
        private bool AllDependenciesAreSuccessful()
        {
            var waitList = new StringBuilder();
            // A null Dependencies is treated as having no dependencies.
            Dependencies?.ForEach(d =>
            {
                var dependencyCheck = _serviceCheckManager[d];
                if (dependencyCheck == null || dependencyCheck.CheckState != State.Success)
                {
                    waitList.Append(waitList.Length > 0 ? ", " : "");
                    // A dependency the manager cannot resolve shows as "UNKNOWN:" with an empty
                    // state, so the list reads like "InternetCheck:Error, UNKNOWN:".
                    waitList.Append(dependencyCheck?.GetType().Name ?? "UNKNOWN");
                    waitList.Append($":{dependencyCheck?.CheckState}");
                }
            });
            if (waitList.Length > 0)
            {
                // This is reported as an Error result, so a check blocked by dependencies moves to
                // Error and is subject to the same repeat suppression.
                ReportError($"Dependency checks incomplete ({waitList})");
                return false;
            }
            return true;
        }
        protected void ReportSuccess(string message)
        {
            ReportCheckResult(State.Success, message);
        }
        protected void ReportWarning(string message)
        {
            ReportCheckResult(State.Warning, message);
        }
        protected void ReportError(string message, Exception ex = null)
        {
            ReportCheckResult(State.Error, message, ex);
        }
        private void ReportCheckResult(State state, string message, Exception exception = null)
        {
            // All four conditions must match to suppress a report. For example, an error logged at
            // minute 0 is dropped when repeated at minute 30, but logged again at minute 65, which
            // also restarts the hour. A null exception matches a stored null exception message.
            if (DateTime.UtcNow < _repeatLogTime &&
                CheckState == state &&
                _checkMessage == message &&
                exception?.Message == _checkExceptionMessage)
            {
                // Swallow repeated error messages that would clutter log
                return;
            }
            try
            {
                // This is computed before CheckState is overwritten, and it decides whether
                // dependents are triggered at the end.
                var stateChanged = state != CheckState;
                CheckState = state;
                switch (CheckState)
                {
                    case State.Success:
                        LogInfo(message);
                        break;
                    case State.Warning:
                        LogWarn(message);
                        break;
                    case State.Error:
                        if (exception != null)
                            LogError(message, exception);
                        else
                            LogError(message);
                        break;
                    default:
                        _logger.Error(FormatLogMessage("Encountered unsupported check state!"));
                        break;
                }
                _checkMessage = message;
                _checkExceptionMessage = exception?.Message;
                // The hour is counted from this logged report, not from the first occurrence.
                _repeatLogTime = DateTime.UtcNow + TimeSpan.FromHours(1);

                if (stateChanged)
                    TriggerChecksDependingOnUs();


            }
            catch (Exception ex)
            {
                // If logging or triggering throws, the state is still kept. The stored message and
                // repeat window may not be updated, so the next identical report is logged again.
                CheckState = state; // Note the exception to process state
                _logger.Error("Could not process service check results", ex);
            }
        }
        protected void LogInfo(string message)
        {
            _logger.Info(FormatLogMessage(message));
        }
        private void LogWarn(string message)
        {
            _logger.Warn(FormatLogMessage(message));
        }
        protected void LogError(string message, Exception ex = null)
        {
            if (ex != null)
            {
                _logger.Error(FormatLogMessage(message), ex);
            }
            else
            {
                _logger.Error(FormatLogMessage(message));
            }
        }
        private string FormatLogMessage(string message)
        {
            // Prefix message with the class type for easier management via logs
            return GetType().Name + ": " + message;
        }
        /// <summary>
        /// Schedules this check's own job by Id through the helper.
        /// </summary>
        protected void TriggerCheck()
        {
            _serviceCheckHelper.TriggerJob(Id);
        }
        private void TriggerChecksDependingOnUs()
        {
            _serviceCheckManager.ServiceChecks.ForEach(c =>
            {
                if (c.Enabled && c.CheckState != State.Success)
                {
                    // A check counts as dependent when one of its dependencies resolves through
                    // the manager to a check with this Id.
                    if (c.Dependencies != null && c.Dependencies.Any(d => _serviceCheckManager[d]?.Id == Id))
                    {
                        _serviceCheckHelper.TriggerJob(c.Id);
                    }
                }
            });
        }
    }
}
