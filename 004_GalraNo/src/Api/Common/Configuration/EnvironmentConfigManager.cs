/*
 * Resolves the management API URL through a lookup chain. A runtime override set through Set comes
 * first, then the appSettings entry of the same name, then the built-in default. Get converts the
 * found text to the requested type and falls back to the default when the value is blank or
 * conversion fails.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace GalraNo.Api.Common.Configuration
{
    public interface IEnvironmentConfigManager
    {
        string MgmtApiUrl { get; set; }
    }

    public class EnvironmentConfigManager : IEnvironmentConfigManager
    {
        /// <summary>
        /// Static, so an override set through any instance applies to all instances in the process.
        /// </summary>
        private static readonly Dictionary<string, string> Overrides = new Dictionary<string, string>();

        public string MgmtApiUrl
        {
            get { return Get("MgmtApiUrl", DefaultConfigOptions.MgmtApiUrl); }
            set { Set("MgmtApiUrl", value); }
        }

        public void Set(string key, string value)
        {
            if (Overrides.ContainsKey(key))
                Overrides[key] = value;
            else
                Overrides.Add(key, value);
        }

        public T Get<T>(string key, T defaultValue)
        {
            string value;

            if (!Overrides.TryGetValue(key, out value))
                value = ConfigurationManager.AppSettings[key];

            // An override set to a blank value also lands here, so it forces the default rather
            // than falling through to appSettings.
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            try
            {
                return ((T)Convert.ChangeType(value, typeof(T)));
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
