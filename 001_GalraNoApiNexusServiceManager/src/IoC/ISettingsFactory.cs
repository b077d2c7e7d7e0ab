using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.IoC
{
    public interface ISettingsFactory
    {
        /// <summary>
        /// Gets a setting, creating it when it does not exist
        /// </summary>
        /// <typeparam name="T">Database settings to get</typeparam>
        public T GetOrCreateSetting<T>(string instanceName = null);

        /// <summary>
        /// Changes or adds a databaseSettings instance
        /// </summary>
        /// <typeparam name="T">Setting type</typeparam>
        /// <param name="setting">New setting to store</param>
        /// <param name="instanceName">Name of the instance in console settings to store; null keeps the
        /// instance the setting was got for (the global one for a new object)</param>
        public T StoreSettingInstance<T>(T setting, string instanceName = null);

        /// <summary>
        /// Writes stored settings to disk; without it, changes are lost.
        /// </summary>
        public void SaveSettings();
    }
}
