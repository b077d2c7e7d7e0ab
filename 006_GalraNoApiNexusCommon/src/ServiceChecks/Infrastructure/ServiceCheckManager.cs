/*
 * Builds, keeps and schedules the set of service checks. Start reads the settings once and turns
 * each one into a check through a lazily resolved check provider. For each enabled check it
 * creates the checks that check depends on, and it stores everything in one dictionary keyed by
 * check id. It then schedules each enabled check as a Quartz job with a repeating trigger. A
 * setting whose id is already stored updates that check instead, and the old values come back if
 * the check then reports an invalid configuration. Stop ends the jobs by id, and Dispose disposes
 * each stored check.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Providers.Scheduling;
using GalraNo.Api.Common.Logger;
using Quartz;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckManager : IServiceCheckManager, IDisposable
    {
        private readonly IScheduleProvider _scheduleProvider;
        /// <summary>
        /// The provider is resolved only on first use, through CheckProvider.
        /// </summary>
        private readonly Lazy<IServiceCheckProvider> _lazyCheckProvider;
        private readonly IServiceCheckSettingProvider _configProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds every stored check by its id. The provider derives that id from the check's type
        /// and effective parameters, so a dependency and a configured check with the same type and
        /// parameters share one entry.
        /// </summary>
        private readonly Dictionary<Guid, IServiceCheck> _serviceChecks = new Dictionary<Guid, IServiceCheck>();
        /// <summary>
        /// Ids of checks created or needed as dependencies. A later setting for the same id may not
        /// change their Enabled flag, so a check cannot be disabled under a parent that needs it.
        /// </summary>
        private readonly List<Guid> _dependentCheckIds = new List<Guid>();

        /// <summary>
        /// Makes a second Start do nothing until Stop clears this flag.
        /// </summary>
        private bool _started;

        public ServiceCheckManager(IScheduleProvider scheduleProvider,
            Lazy<IServiceCheckProvider> lazyCheckProvider,
            IServiceCheckSettingProvider configProvider,
            ILogger logger)
        {
            _scheduleProvider = scheduleProvider;
            _lazyCheckProvider = lazyCheckProvider;
            _configProvider = configProvider;
            _logger = logger;
        }

        private IServiceCheckProvider CheckProvider => _lazyCheckProvider.Value;

        public IServiceCheck this[ServiceCheckDependency dependency]
        {
            // Converts the dependency's type and parameters to an id and looks that id up, so the
            // result is null when no such check is stored.
            get { return this[CheckProvider.GetServiceCheckId(dependency.Type, dependency.Parameters)]; }
        }
        public IServiceCheck this[Guid id]
        {
            get { return _serviceChecks.ContainsKey(id) ? _serviceChecks[id] : null; }
        }

        public IReadOnlyList<IServiceCheck> ServiceChecks
        {
            // Returns a new list on each call, so callers enumerate a snapshot rather than the
            // dictionary itself.
            get { return _serviceChecks.Values.ToList(); }
        }

        public void Notify(string message)
        {
        }

        public Task ProcessException(Exception ex)
        {
            // Runs on a task-pool thread and calls each check's ProcessException in turn. A throw
            // from one check is logged and does not stop the others.
            return Task.Factory.StartNew(() =>
            {
                var keys = _serviceChecks.Keys;

                foreach (var key in keys)
                {
                    try
                    {
                        _serviceChecks[key].ProcessException(ex);
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"ProcessException failure for {_serviceChecks[key].GetType()}.");
                        _logger.Error(e);
                    }
                }
            });
        }

        public void Start()
        {
            if (_started) return;

            // A null result skips both creation and scheduling, yet the manager is still marked as
            // started below.
            var checkSettings = _configProvider.GetServiceCheckConfigs();

            if (checkSettings != null)
            {
                foreach (var config in checkSettings)
                {
                    try
                    {
                        // The id depends on both name and parameters, so two settings with the
                        // same name but different parameters produce two separate checks.
                        var serviceCheckId = CheckProvider.GetServiceCheckId(config.Name, config.Parameters);

                        if (_serviceChecks.ContainsKey(serviceCheckId))
                        {
                            _logger.Info($"Service check '{config.Name}' already exists, using new configuration.");

                            // Saves the current values so they can be restored if the new values
                            // make the check invalid.
                            var currentInterval = _serviceChecks[serviceCheckId].Interval;
                            var currentState = _serviceChecks[serviceCheckId].NotificationState;
                            var currentEnabled = _serviceChecks[serviceCheckId].Enabled;
                            var currentStartImmediately = _serviceChecks[serviceCheckId].StartImmediately;

                            // An interval of zero or less falls back to 600.
                            _serviceChecks[serviceCheckId].Interval = config.Interval <= 0 ? 600 : config.Interval;
                            _serviceChecks[serviceCheckId].NotificationState = config.NotificationState;

                            if (!_dependentCheckIds.Contains(serviceCheckId))
                                _serviceChecks[serviceCheckId].Enabled = config.Enabled;

                            // This branch can only switch StartImmediately on; a setting with
                            // false leaves a true value as it is.
                            if (config.StartImmediately)
                                _serviceChecks[serviceCheckId].StartImmediately = config.StartImmediately;

                            // Validity is judged after the new values are applied. On failure all
                            // four values are restored, including Enabled.
                            if (!_serviceChecks[serviceCheckId].IsConfigurationValid)
                            {
                                _logger.Info($"The new configuration for service check '{config.Name}' is invalid. Reverting back to the previous configuration.");

                                _serviceChecks[serviceCheckId].Interval = currentInterval;
                                _serviceChecks[serviceCheckId].NotificationState = currentState;
                                _serviceChecks[serviceCheckId].Enabled = currentEnabled;
                                _serviceChecks[serviceCheckId].StartImmediately = currentStartImmediately;
                            }

                            // A check stored disabled got no dependencies, so they are created when
                            // a later setting enables it; without them it stays disabled.
                            if (!currentEnabled && _serviceChecks[serviceCheckId].Enabled)
                            {
                                var dependentChecks = new Dictionary<Guid, IServiceCheck>();

                                // The dependencies take this setting's flags. If creating them
                                // fails, the check is disabled again and none of the collected
                                // dependencies is stored.
                                if (!CreateDependentChecks(_serviceChecks[serviceCheckId].Dependencies, config, dependentChecks))
                                {
                                    _logger.Error($"Unable to create dependent service check(s) for '{_serviceChecks[serviceCheckId].GetType().FullName}'. Keeping it disabled...");
                                    _serviceChecks[serviceCheckId].Enabled = false;
                                    continue;
                                }

                                foreach (var id in dependentChecks.Keys)
                                {
                                    _serviceChecks.Add(id, dependentChecks[id]);
                                }
                            }

                            continue;
                        }

                        // An unknown or ambiguous name throws ConfigurationErrorsException, which
                        // is caught below and logged as a skipped check.
                        var serviceCheck = CheckProvider.CreateServiceCheck(config);

                        // An invalid check is neither stored nor scheduled.
                        if (!serviceCheck.IsConfigurationValid)
                        {
                            _logger.Error($"The configuration for '{serviceCheck.GetType().FullName}' is invalid.");
                            continue;
                        }

                        // A disabled check is stored but gets no dependencies and is not
                        // scheduled until a later setting enables it.
                        if (serviceCheck.Enabled)
                        {
                            var dependentChecks = new Dictionary<Guid, IServiceCheck>();
                            
                            if (!CreateDependentChecks(serviceCheck.Dependencies, config, dependentChecks))
                            {
                                _logger.Error($"Unable to create dependent service check(s) for '{serviceCheck.GetType().FullName}'. Skipping check...");
                                continue;
                            }
                            
                            foreach (var id in dependentChecks.Keys)
                            {
                                _serviceChecks.Add(id, dependentChecks[id]);
                            }
                        }

                        // The check is stored even when it is disabled, so a later setting with
                        // the same id can enable it.
                        _serviceChecks.Add(serviceCheck.Id, serviceCheck);
                    }
                    catch (ConfigurationErrorsException e)
                    {
                        _logger.Error(e);
                        _logger.Info($"Skip '{config.Name}' check....");
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"An unknown exception occurred while trying to create the '{config.Name}' check. Skipping check....");
                        _logger.Error(e);
                    }
                }

                // Scheduling waits until every setting has been processed, so a check that was
                // stored disabled and enabled by a later setting is scheduled too;
                // ScheduleServiceCheck skips checks that are still disabled.
                foreach (var serviceCheck in _serviceChecks.Values)
                {
                    ScheduleServiceCheck(serviceCheck);
                }
            }

            _started = true;
        }

        public void Stop()
        {
            if (_serviceChecks.Count > 0)
            {
                // Ends the job for every stored id, including disabled checks that were never
                // scheduled. The checks stay stored, so a later Start finds their ids and takes
                // the update path for them.
                foreach (var key in _serviceChecks.Keys)
                {
                    _scheduleProvider.EndScheduledJob(key);
                }
            }

            _started = false;
        }

        /// <summary>
        /// Walks the dependency tree of one check and collects newly built dependency checks into
        /// dependentChecks by id. It returns false on the first failure, and the caller stores the
        /// collected checks only on success. A dependency that is already stored is updated in
        /// place instead: it is enabled and built out if the setting is enabled, switched to start
        /// immediately if asked, and marked as a dependency. recursiveDepth is 1 for direct
        /// dependencies and 2 for their dependencies. A third level fails only if it actually has
        /// dependencies, because the empty check runs first.
        /// </summary>
        private bool CreateDependentChecks(IReadOnlyCollection<ServiceCheckDependency> dependencies, ServiceCheckSetting config, Dictionary<Guid, IServiceCheck> dependentChecks, int recursiveDepth = 1)
        {
            // no dependencies so we can return immediately
            if (dependencies == null || dependencies.Count(d => d != null) == 0) return true;

            // Keep max recursion at 2
            if (recursiveDepth > 2)
            {
                _logger.Warn("Maximum recursive depth reached.");
                return false;
            }

            foreach (var dependency in dependencies)
            {
                // Null entries are skipped, matching the count that ignores nulls above.
                if (dependency == null) continue;

                try
                {
                    var dependencyId = CheckProvider.GetServiceCheckId(dependency.Type, dependency.Parameters);

                    if (_serviceChecks.ContainsKey(dependencyId))
                    {
                        //The parent hasn't been evaluated yet, and the new one is enabled, then eval it
                        if (config.Enabled && !_serviceChecks[dependencyId].Enabled)
                        {
                            // Stored disabled, it got no dependencies of its own.
                            if (!CreateDependentChecks(_serviceChecks[dependencyId].Dependencies, config, dependentChecks, recursiveDepth + 1))
                                return false;
                            _serviceChecks[dependencyId].Enabled = true;
                        }

                        // Like the update path in Start, this only raises StartImmediately and
                        // never lowers it.
                        if (config.StartImmediately && !_serviceChecks[dependencyId].StartImmediately)
                            _serviceChecks[dependencyId].StartImmediately = true;

                        if (!_dependentCheckIds.Contains(dependencyId))
                            _dependentCheckIds.Add(dependencyId);

                        continue;
                    }

                    // The dependency was already collected earlier in this walk, for example as a
                    // dependency shared by two siblings, so skipping it keeps the Add below from
                    // throwing on a duplicate key.
                    if (dependentChecks.ContainsKey(dependencyId)) continue;

                    var dependentCheck = CheckProvider.CreateServiceCheck(dependency.Type, dependency.Parameters);

                    if (!dependentCheck.IsConfigurationValid)
                    {
                        _logger.Error($"The configuration for the dependency '{dependency.Type.FullName}' is invalid.");
                        return false;
                    }

                    // Its own dependencies are collected first, so deeper checks enter
                    // dependentChecks before their parent.
                    if (!CreateDependentChecks(dependentCheck.Dependencies, config, dependentChecks, recursiveDepth + 1))
                        return false;

                    // Dependencies take the flags of the parent's setting rather than settings of
                    // their own. A later setting with the same id can change their interval and
                    // notification state, but not Enabled.
                    dependentCheck.Enabled = config.Enabled;
                    dependentCheck.Interval = (config.Interval <= 0 ? 600 : config.Interval);
                    dependentCheck.StartImmediately = config.StartImmediately;
                    dependentCheck.NotificationState = config.NotificationState;

                    _dependentCheckIds.Add(dependencyId);

                    dependentChecks.Add(dependencyId, dependentCheck);
                }
                catch (ConfigurationErrorsException e)
                {
                    _logger.Error(e);
                    return false;
                }
                catch (Exception e)
                {
                    _logger.Error($"An unknown exception occurred while trying to create the '{dependency.Type.FullName}' dependency for '{config.Name}'.");
                    _logger.Error(e);
                    return false;
                }
            }

            return true;
        }

        private void ScheduleServiceCheck(IServiceCheck serviceCheck)
        {
            if (!serviceCheck.Enabled) return;

            // The job is keyed by the check id, the same id that Stop passes to EndScheduledJob.
            var jobKey = new JobKey(serviceCheck.Id.ToString());

            var job = JobBuilder.Create<ServiceCheckJob>()
                                .WithIdentity(jobKey)
                                .Build();

            // An interval of 10 seconds or less becomes 600. For example, 5 gives a 600-second
            // schedule, while 11 is kept.
            var interval = serviceCheck.Interval > 10 ? serviceCheck.Interval : 600;

            // With StartImmediately the first run is now; otherwise the first run comes one
            // interval from now, and after that it repeats at that interval.
            var trigger = TriggerBuilder.Create()
                                        .ForJob(jobKey)
                                        .StartAt(serviceCheck.StartImmediately ? DateTimeOffset.UtcNow : DateBuilder.FutureDate(interval, IntervalUnit.Second))
                                        .WithSimpleSchedule(a => a.WithIntervalInSeconds(interval).RepeatForever().WithMisfireHandlingInstructionIgnoreMisfires())
                                        .Build();

            _scheduleProvider.ScheduleJob(job, trigger);
        }

        /// <summary>
        /// Returns null when none of the given types matches an enabled check in the error state.
        /// Otherwise it logs a message naming the failing types and returns it. Types that don't
        /// implement IServiceCheck are dropped first, and matching uses the exact runtime type, so
        /// a subclass doesn't match its base. Two failing instances of one type with different
        /// parameters list that type's name twice.
        /// </summary>
        public string GetPostStartupCheckErrorMessageAndLog(string callingService, params Type[] types)
        {
            if (types == null || types.Length == 0) return null;

            types = types.Where(x => typeof(IServiceCheck).IsAssignableFrom(x)).ToArray();

            List<Type> failingCheckTypes = ServiceChecks
                .Where(x => types.Contains(x.GetType()) && x.Enabled && x.CheckState == State.Error)
                .ToList()
                .Select(x => x.GetType())
                .ToList();
            string message = null;

            if (failingCheckTypes.Any())
            {
                message = $"{callingService} is unavailable because the following service checks are in an error state: {string.Join(", ", failingCheckTypes.Select(x => x.Name))}.";
                _logger.Error(message);
            }

            return message;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A call with disposing false does nothing; a call with true disposes every stored
            // check, including disabled ones.
            if (!disposing) return;

            foreach (var id in _serviceChecks.Keys)
            {
                _serviceChecks[id].Dispose();
            }
        }

    }
}
