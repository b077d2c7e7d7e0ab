/*
 * Reads an appSettings value as type T through the GetWithDefault extension, passing along the
 * caller's default value.
 */
using System.Configuration;
using GalraNo.Api.Common.Extensions;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class ConfigurationManagerProvider : IConfigurationManagerProvider
    {
        public T GetAppSettingWithDefault<T>(string key, T defaultValue)
        {
            return ConfigurationManager.AppSettings.GetWithDefault(key, defaultValue);
        }
    }
}
