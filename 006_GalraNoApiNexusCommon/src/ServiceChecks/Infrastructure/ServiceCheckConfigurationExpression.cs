/*
 * Collects the check instances and optional type-to-object factory that a configure callback
 * supplies, which ServiceCheckConfiguration's constructor then reads. Checks keep their add order
 * with duplicates included, and a later ConstructCheckUsing call replaces an earlier factory.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckConfigurationExpression : IServiceCheckConfigurationExpression
    {
        public ServiceCheckConfigurationExpression()
        {
            ServiceChecks = new List<IServiceCheck>();
        }

        public Func<Type, object> CheckConstructor { get; private set; }

        public void AddCheck(IServiceCheck serviceCheck)
        {
            ServiceChecks.Add(serviceCheck);
        }

        public void ConstructCheckUsing(Func<Type, object> checkConstructor)
        {
            CheckConstructor = checkConstructor;
        }

        public List<IServiceCheck> ServiceChecks { get; }
    }
}
