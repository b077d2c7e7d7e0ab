/*
 * Wraps one performance counter: create it from category, counter and instance names, check
 * IsCounterCreated, then read values asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IPerformanceCounterProvider : IDisposable
    {
        void CreateCounter(string categoryName, string counterName, string instanceName);
        bool IsCounterCreated { get; }
        Task<float> NextValueAsync();
    }
}
