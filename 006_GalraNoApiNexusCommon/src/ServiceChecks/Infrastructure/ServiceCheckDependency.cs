/*
 * Identifies a service check by type plus parameter values; the helper looks up parameterless
 * checks by passing null parameters.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public sealed class ServiceCheckDependency
    {
        public ServiceCheckDependency(Type type, IReadOnlyDictionary<string, object> parameters)
        {
            Type = type;
            Parameters = parameters;
        }

        public Type Type { get; private set; }

        public IReadOnlyDictionary<string, object> Parameters { get; private set; }
    }
}
