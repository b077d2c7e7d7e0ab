/*
 * Holds one PerformanceCounter, which each CreateCounter call replaces, and paces reads so that
 * NextValueAsync calls are at least one second apart. Without a counter, NextValueAsync still
 * waits as usual and returns 0.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class PerformanceCounterProvider : IPerformanceCounterProvider, IDisposable
    {
        private PerformanceCounter _processorPerformanceCounter;
        private DateTime _lastCheckTime;

        public void CreateCounter(string categoryName, string counterName, string instanceName)
        {
            DestroyCounter();
            _processorPerformanceCounter = new PerformanceCounter(categoryName, counterName, instanceName);
        }

        public bool IsCounterCreated => _processorPerformanceCounter != null;

        private static readonly TimeSpan _minimumTimeBetweenChecks = new TimeSpan(0, 0, 0, 1);

        public async Task<float> NextValueAsync()
        {
            // A recent read waits the full second, not just the remainder: a read made 0.4 s after
            // the previous one is delayed by 1 s. MinValue, the value before any read on this
            // counter, also forces the wait.
            if (_lastCheckTime == DateTime.MinValue || DateTime.UtcNow - _lastCheckTime < _minimumTimeBetweenChecks)
            {
                // To use the PerformanceCounter Object in .Net you must wait at least 1000 milliseconds between calls to NextValue to get valid data
                await Task.Delay(_minimumTimeBetweenChecks);
            }

            try
            {
                return _processorPerformanceCounter?.NextValue() ?? 0;
            }
            finally
            {
                // This runs even if NextValue throws, so the next call is still paced from this
                // attempt.
                _lastCheckTime = DateTime.UtcNow;
            }
        }

        private void DestroyCounter()
        {
            if (_processorPerformanceCounter != null)
            {
                _processorPerformanceCounter.Dispose();
                _processorPerformanceCounter = null;
                // Resetting the time makes the first read of a replacement counter wait.
                _lastCheckTime = DateTime.MinValue;
            }
        }

        public void Dispose()
        {
            DestroyCounter();
        }
    }
}
