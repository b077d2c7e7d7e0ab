/*
 * Resolves log level and log file path through a lookup chain. A runtime override set through Set
 * comes first, then appSettings, then the defaults in DefaultConfigOptions. The override store is
 * static, so values set on one instance are seen by all. It works the same way as
 * EnvironmentConfigManager but keeps a separate dictionary.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace GalraNo.Api.Common.Configuration
{
    public interface ILogConfigManager
    {
        string LogLevel { get; set; }
        string LogFilePath { get; set; }
    }

    public class LogConfigManager : ILogConfigManager
    {
        /// <summary>
        /// This is separate from EnvironmentConfigManager's store, so keys set on one manager never
        /// appear in the other.
        /// </summary>
        private static readonly Dictionary<string, string> m_Overrides = new Dictionary<string, string>();

        public string LogLevel
        {
            get { return Get("LogLevel", DefaultConfigOptions.DefaultLogLevel); }
            set { Set("LogLevel", value); }
        }

        public string LogFilePath
        {
            get { return Get("LogFilePath", DefaultConfigOptions.LogFilePath); }
            set { Set("LogFilePath", value); }
        }

        public void Set(string key, string value)
        {
            if (m_Overrides.ContainsKey(key))
                m_Overrides[key] = value;
            else
                m_Overrides.Add(key, value);
        }

        public T Get<T>(string key, T defaultValue)
        {
            string value;

            if (!m_Overrides.TryGetValue(key, out value))
                value = ConfigurationManager.AppSettings[key];

            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            try
            {
                // If the text cannot be converted, the default wins: Get<int>("X", 5) with the
                // setting "abc" returns 5.
                return ((T) Convert.ChangeType(value, typeof (T)));
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
