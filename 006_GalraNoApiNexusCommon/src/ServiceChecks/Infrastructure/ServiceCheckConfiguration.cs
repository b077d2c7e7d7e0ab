/*
 * Builds a catalogue of service check types from a StructureMap or Unity container, then registers
 * it in that container together with a provider made from it. Both paths pick out registered
 * concrete types that implement IServiceCheck and turn them into a configuration expression. The
 * Unity path resolves each type and adds the instance; the StructureMap path hands the type list
 * to another Configure overload. The constructor serializes each check's settings into a
 * name-to-value dictionary, stores it with the type as a definition and disposes the instance. The
 * serializer and check constructor stay on the configuration for the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using StructureMap;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public partial class ServiceCheckConfiguration
    {
        /// <summary>
        /// Adds the configuration details to the StructureMap
        /// </summary>
        /// <param name="container"></param>
        public static void Configure(IContainer container)
        {
            // The configuration is built once from the registrations present now, and the type
            // list is materialized eagerly. Checks registered after this call are not included.
            ServiceCheckConfiguration serviceCheckConfiguration = GetConfiguration(container);
            container.Configure(a =>
            {
                ////
                // Add the configuration as itself, and configure IServiceCheckProvider using these as inputs
                a.For<ServiceCheckConfiguration>().Use<ServiceCheckConfiguration>(serviceCheckConfiguration);
                // The provider is obtained by calling CreateCheckProvider on the configuration
                // registered just above, so both share the same definitions.
                a.For<IServiceCheckProvider>().Use<IServiceCheckProvider>(b => b.GetInstance<ServiceCheckConfiguration>().CreateCheckProvider());
            });
        }

        public static ServiceCheckConfiguration GetConfiguration(IContainer container)
        {
            Type interfaceType = typeof(IServiceCheck);

            // ReturnedType is each registered instance's concrete type, and interfaces are
            // excluded. Unlike the Unity path there is no Distinct, so a type registered twice is
            // listed twice.
            var checks =
                container.Model.AllInstances.Select(instance => new {instance, checkType = instance.ReturnedType})
                    .Where(
                        a =>
                            interfaceType.IsAssignableFrom(a.checkType) &&
                            !a.checkType.IsInterface)
                    .Select(a => a.checkType)
                    .ToList();

            return new ServiceCheckConfiguration(a =>
            {
                Configure(a, container, checks);
            });
        }

        /// <summary>
        /// Used With Unity Container
        /// </summary>
        /// <param name="container"></param>
        public static void ConfigureUnityContainer(IUnityContainer container)
        {
            ServiceCheckConfiguration serviceCheckConfiguration = GetConfiguration(container);
            container.RegisterInstance(typeof(ServiceCheckConfiguration), serviceCheckConfiguration);
            // Resolving the instance just registered returns that same object, so a single
            // provider is created from it and registered as an instance.
            var resolved = container.Resolve<ServiceCheckConfiguration>();
            container.RegisterInstance(typeof(IServiceCheckProvider), resolved.CreateCheckProvider());
        }

        public static ServiceCheckConfiguration GetConfiguration(IUnityContainer container)
        {
            Type interfaceType = typeof(IServiceCheck);

            // MappedToType is each registration's implementation type. Distinct collapses a type
            // registered more than once, for example under several names, so it is resolved once.
            List<Type> checks =
                container.Registrations.Select(registration => new { registration, checkType = registration.MappedToType })
                    .Where(a =>
                            interfaceType.IsAssignableFrom(a.checkType) &&
                            !a.checkType.IsInterface)
                    .Select(a => a.checkType).Distinct().ToList();

            return new ServiceCheckConfiguration(a =>
            {
                // This becomes the configuration's CheckConstructor. Without it,
                // Activator.CreateInstance is used, which needs a public parameterless
                // constructor.
                a.ConstructCheckUsing(t => container.Resolve(t));
                foreach (Type check in checks)
                {
                    // The cast cannot yield null for these types, since each was filtered as
                    // assignable to IServiceCheck. The instance only supplies its current property
                    // values.
                    var configuredInstance = container.Resolve(check) as IServiceCheck;
                    a.AddCheck(configuredInstance);
                }
            });
        }

        private static ServiceCheckConfigurationExpression Build(Action<IServiceCheckConfigurationExpression> configure)
        {
            var configurationExpression = new ServiceCheckConfigurationExpression();
            configure(configurationExpression);

            return configurationExpression;
        }

        public ServiceCheckConfiguration(ServiceCheckConfigurationExpression configurationExpression)
        {
            CheckConstructor = configurationExpression.CheckConstructor ?? Activator.CreateInstance;
            ServiceCheckDefinitions = new List<ServiceCheckDefinition>();
            // The resolver limits output to writable properties not named on IServiceCheck.
            // Populate fills defaults for missing members, and unknown JSON members are ignored.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new ServiceCheckContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Populate,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            Serializer = JsonSerializer.Create(settings);
            foreach (IServiceCheck serviceCheck in configurationExpression.ServiceChecks)
            {
                Type type = serviceCheck.GetType();
                var parameters = new Dictionary<string, object>();
                // The check is round-tripped through a JObject to get a plain name-to-value
                // dictionary. For example, a check with a settable Timeout of 30 yields {
                // "Timeout": 30 }.
                using (JsonReader reader = JObject.FromObject(serviceCheck, Serializer).CreateReader())
                {
                    Serializer.Populate(reader, parameters);
                    var definition = new ServiceCheckDefinition(type, parameters);
                    ServiceCheckDefinitions.Add(definition);
                }
                // The instance is only a template, so it is disposed once its values are captured;
                // the definition keeps the type, not the object.
                serviceCheck.Dispose();
            }
        }

        public ServiceCheckConfiguration(Action<IServiceCheckConfigurationExpression> configure)
            : this(Build(configure))
        {
        }

        public Func<Type, object> CheckConstructor { get; }

        public List<ServiceCheckDefinition> ServiceCheckDefinitions { get; }

        public JsonSerializer Serializer { get; }

        /// <summary>
        /// Each call returns a new provider built from this configuration.
        /// </summary>
        public IServiceCheckProvider CreateCheckProvider()
        {
            return new ServiceCheckProvider(this);
        }
    }
}
