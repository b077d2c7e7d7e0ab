/*
 * Pairs a service check type with the property values captured from an instance of it. The
 * dictionary passed in is stored itself, not copied, and exposed read-only.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckDefinition
    {
        public ServiceCheckDefinition(Type checkType, Dictionary<string, object> defaultParameters)
        {
            CheckType = checkType;
            DefaultParameters = defaultParameters;
        }

        public Type CheckType { get; }

        public IReadOnlyDictionary<string, object> DefaultParameters { get; }
    }
}
