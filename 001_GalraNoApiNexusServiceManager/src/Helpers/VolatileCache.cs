/*
 * Stores key-value pairs in one synchronized Hashtable held in a static field, so every instance
 * reads and writes the same entries, and the instance name is static and shared too.
 */
using System;

namespace GalraNo.Api.Nexus.ServiceManager.Helpers
{ // hashtable helper
    public class VolatileCache : IVolatileCache
    {
        // Hashtable functions are synchronized.
        private static readonly System.Collections.Hashtable m_Cache = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());

        private static string _instanceName;

        public string InstanceName
        {
            get => _instanceName;
            set => _instanceName = value;
        }

        /// <summary>
        /// A missing key or a stored null gives default(T); otherwise the value is converted with
        /// Convert.ChangeType, so a stored 5 read as string returns "5".
        /// </summary>
        public T Get<T>(object key)
        {
            var value = m_Cache[key];

            if (value == null)
                return default(T);

            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// An existing key is overwritten.
        /// </summary>
        public void Set<T>(object key, T value)
        {
            m_Cache[key] = value;
        }
    }
}
