/*
 * Reads and writes one configuration option, the SmartStyleUrl key under the API app's
 * ExternalApps instance. Each call resolves a new repository from the container and disposes it
 * before returning. The getter and setter share the three constants, so both address the same row.
 */
using System.Linq;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Models;
using StructureMap;
using GalraNo.Api.Nexus.Common.DataAccess.Repository;
using GalraNo.Api.Nexus.Common.Extensions;

namespace GalraNo.Api.Nexus.Common.Engine
{
    /// <summary>
    /// The Smart Style Url Engine
    /// </summary>
    public class SmartStyleUrlEngine : ISmartStyleUrlEngine
    {
        private const string ConfigurationOptionAppName = "API";
        private const string ConfigurationOptionInstanceName = "ExternalApps";
        private const string ConfigurationOptionKeyName = "SmartStyleUrl";

        private readonly IContainer _container;

        /// <summary>
        /// initializes a new instance of SmartStyleUrlEngine.
        /// </summary>
        public SmartStyleUrlEngine(IContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// gets smart style url from SQL, if not found, returns null
        /// </summary>
        /// <returns></returns>
        public string GetSmartStyleUrl()
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // Returns null when no such row exists, including before the first
                // SetSmartStyleUrl.
                var smartStyleUrlOption = repo.GetConfigurationOptions()
                    .WithAppName(ConfigurationOptionAppName)
                    .WithInstanceName(ConfigurationOptionInstanceName)
                    .WithKeyName(ConfigurationOptionKeyName)
                    .FirstOrDefault();

                return smartStyleUrlOption?.OptionValue;
            }
        }

        /// <summary>
        /// sets smart style url in SQL
        /// </summary>
        /// <param name="smartStyleUrl"></param>
        public void SetSmartStyleUrl(string smartStyleUrl)
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            { 
                // Both timestamps take this one value from the repository's GetServerTime, rather
                // than the local clock used by the install and activation code, so the two are
                // identical.
                var now = repo.GetServerTime();
                var smartStyleUrlConfigurationOption = new ConfigurationOption
                {
                    AppName = ConfigurationOptionAppName,
                    CreatedBy = 0,
                    CreateTimestamp = now,
                    InstanceName = ConfigurationOptionInstanceName,
                    KeyName = ConfigurationOptionKeyName,
                    OptionValue = smartStyleUrl,
                    ModifiedBy = 0,
                    ModifyTimestamp = now
                };

                // CreatedBy and ModifiedBy are 0. Whether an existing row is replaced is decided
                // by the repository's AddOrUpdate.
                repo.AddOrUpdateDatabaseConfigurationOption(smartStyleUrlConfigurationOption);
            }
        }
    }
}
