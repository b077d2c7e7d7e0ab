/*
 * Creates service checks from a name or a type plus a parameter map, and computes the id that
 * identifies a check. Both paths look up a definition in the configuration, build an instance
 * through the constructor delegate and assign the id. They then copy the parameters onto the
 * instance's properties with the configuration's JSON serializer. The id is an MD5 hash of the
 * base implementation type's full name and the lowercased JSON of the effective parameters, so the
 * same type and parameters give the same Guid.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckProvider : IServiceCheckProvider
    {
        public ServiceCheckProvider(ServiceCheckConfiguration configuration)
            : this(configuration, configuration.CheckConstructor)
        {
        }

        public ServiceCheckProvider(ServiceCheckConfiguration configuration, Func<Type, object> checkConstructor)
        {
            Configuration = configuration;
            m_CheckConstructor = checkConstructor;
        }

        public ServiceCheckConfiguration Configuration { get; private set; }

        /// <summary>
        /// Copies the setting's flags onto the new check, with an interval of zero or less becoming
        /// 600.
        /// </summary>
        public IServiceCheck CreateServiceCheck(ServiceCheckSetting config)
        {
            var serviceCheck = CreateServiceCheck(config.Name, config.Parameters);

            if (serviceCheck == null)
                return null;

            serviceCheck.Enabled = config.Enabled;
            serviceCheck.Interval = (config.Interval <= 0 ? 600 : config.Interval);
            serviceCheck.StartImmediately = config.StartImmediately;
            serviceCheck.NotificationState = config.NotificationState;

            return serviceCheck;
        }
        public IServiceCheck CreateServiceCheck(string checkName, IReadOnlyDictionary<string, object> parameters)
        {
            var checkDefinition = GetCheckDefinitionFromName(checkName);

            return CreateServiceCheck(checkDefinition, parameters);
        }
        public IServiceCheck CreateServiceCheck(Type checkType, IReadOnlyDictionary<string, object> parameters)
        {
            var checkDefinition = GetCheckDefinitionFromType(checkType);

            return CreateServiceCheck(checkDefinition, parameters);
        }
        private IServiceCheck CreateServiceCheck(ServiceCheckDefinition checkDefinition, IReadOnlyDictionary<string, object> parameters)
        {
            // Throws when the delegate returns something that is not an IServiceCheck, null
            // included.
            var serviceCheck = m_CheckConstructor(checkDefinition.CheckType) as IServiceCheck;

            if (serviceCheck == null)
            {
                throw new Exception("Invalid check type.");
            }

            // The id is computed from the given parameters merged with the defaults, before any
            // parameter is applied to the instance.
            serviceCheck.Id = GetServiceCheckId(checkDefinition, parameters);

            if (parameters != null)
            {
                // Parameter values are written onto the instance's properties by populating it
                // through the configuration's serializer.
                var jobject = JObject.FromObject(parameters);

                using (var reader = jobject.CreateReader())
                {
                    Configuration.Serializer.Populate(reader, serviceCheck);
                }
            }

            return serviceCheck;
        }

        public Guid GetServiceCheckId(string checkName, IReadOnlyDictionary<string, object> parameters)
        {
            var checkDefinition = GetCheckDefinitionFromName(checkName);

            return GetServiceCheckId(checkDefinition, parameters);
        }
        public Guid GetServiceCheckId(Type checkType, IReadOnlyDictionary<string, object> parameters)
        {
            var checkDefinition = GetCheckDefinitionFromType(checkType);

            return GetServiceCheckId(checkDefinition, parameters);
        }
        private Guid GetServiceCheckId(ServiceCheckDefinition checkDefinition, IReadOnlyDictionary<string, object> parameters)
        {
            var type = checkDefinition.CheckType;
            var defaultParameters = checkDefinition.DefaultParameters;

            // Copying with case-insensitive keys lets "timeout" match a default key named
            // "Timeout".
            var testParameters = parameters == null ? null : parameters.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);

            IReadOnlyDictionary<string, object> paramsToTest;

            // Only keys that exist among the defaults count: unknown keys are dropped and missing
            // keys take their default. For example, defaults {A:1,B:2} with given {b:5,C:9} give
            // {A:1,B:5}. Null parameters use the defaults directly, so they produce the same id as
            // an empty map.
            if (testParameters != null)
            {
                var effectiveParameters = new Dictionary<string, object>();
                foreach (var key in defaultParameters.Keys)
                {
                    if (testParameters.ContainsKey(key))
                    {
                        effectiveParameters.Add(key, testParameters[key]);
                    }
                    else
                    {
                        effectiveParameters.Add(key, defaultParameters[key]);
                    }
                }
                paramsToTest = effectiveParameters;
            }
            else
            {
                paramsToTest = defaultParameters;
            }

            // Lowercasing the JSON makes parameter values that differ only in case give the same
            // id. Using the base implementation type means a subclass that declares no Execute of
            // its own shares ids with its base.
            var rawId = GetBaseImplementationType(type).FullName + "|" + GetJsonString(paramsToTest).ToLower();

            // ReSharper disable once UseObjectOrCollectionInitializer : MD5CryptoServiceProvider must be wrapped in Using.
            using (var hash = new MD5CryptoServiceProvider())
            {
                var bytes = Encoding.UTF8.GetBytes(rawId);
                // A 16-byte MD5 digest fills a Guid exactly.
                return new Guid(hash.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Matches the simple or the full type name, ignoring case. No match, or more than one,
        /// throws ConfigurationErrorsException, which the manager logs as a skipped check.
        /// </summary>
        private ServiceCheckDefinition GetCheckDefinitionFromName(string checkName)
        {
            var matches = Configuration.ServiceCheckDefinitions
                .Where(a => String.Equals(a.CheckType.Name, checkName, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(a.CheckType.FullName, checkName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (matches.Count == 0)
                throw new ConfigurationErrorsException("An implementation of IServiceCheck with the name '" + checkName + "' was not found.");

            if (matches.Count > 1)
                throw new ConfigurationErrorsException("Multiple implementations of IServiceCheck were found with the name '" + checkName + "'.");

            return matches[0];
        }
        private ServiceCheckDefinition GetCheckDefinitionFromType(Type checkType)
        {
            // Matches the exact type only; a type with no definition throws ArgumentException.
            var definition = Configuration.ServiceCheckDefinitions.FirstOrDefault(d => d.CheckType == checkType);

            if (definition == null)
            {
                throw new ArgumentException("The 'checkType' parameter must be a concrete implementation of 'IServiceCheck'.");
            }

            return definition;
        }

        private Type GetBaseImplementationType(Type type)
        {
            // This will cause problems if we ever use indirect implementations of IServiceCheck.
            var interfaceType = typeof(IServiceCheck);
            // Climbs while the current type declares no public instance Execute of its own and its
            // base still implements IServiceCheck. ApiLicenseCheck, for example, stays itself
            // because it declares its own Execute override.
            while (type.GetMethod("Execute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) == null && interfaceType.IsAssignableFrom(type.BaseType))
            {
                type = type.BaseType;
            }
            return type;
        }

        private string GetJsonString(IReadOnlyDictionary<string, object> parameters)
        {
            using (StringWriter sw = new StringWriter())
            {
                Configuration.Serializer.Serialize(sw, parameters);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Builds an instance from a definition's type; it comes either from the constructor
        /// argument or from the configuration.
        /// </summary>
        private Func<Type, object> m_CheckConstructor;
    }
}
