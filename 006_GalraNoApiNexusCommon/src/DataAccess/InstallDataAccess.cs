/*
 * Reads and writes rows of the configuration-options table and the version table through an
 * install repository, and also offers a plain connectivity probe. Every data method resolves a new
 * IInstallRepository from the container and disposes it before returning, so no repository or
 * query state outlives a single call. Options are matched on the triple of app name, instance name
 * and key name. The add, get and remove methods all use the same match, so a row written by one is
 * found by the others. CheckConnection uses only the injected connection factory and touches no
 * repository.
 */
using System.Linq;
using GalraNo.Api.Nexus.Common.DataAccess.Repository;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Models;
using StructureMap;
using GalraNo.Api.Nexus.Common.Factories.ConnectionFactories;

namespace GalraNo.Api.Nexus.Common.DataAccess
{
    public class InstallDataAccess : IInstallDataAccess
    {
        /// <summary>
        /// Used as a factory: each method asks it for its own repository instance inside a using
        /// block.
        /// </summary>
        private readonly IContainer _container;
        private readonly IDbConnectionFactory _dbConnectionFactory;

        public InstallDataAccess(IContainer container, IDbConnectionFactory dbConnectionFactory)
        {
            _container = container;
            _dbConnectionFactory = dbConnectionFactory;
        }

        /// <summary>
        /// add or update ConfigurationOption
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="instanceName"></param>
        /// <param name="keyName"></param>
        /// <param name="optionValue"></param>
        public void AddOrUpdateDatabaseConfigurationOption(string appName, string instanceName,
            string keyName, string optionValue)
        {
            // Updating is done as remove-then-add: a matching row is deleted and a fresh one
            // inserted. Both timestamps therefore become the current local time, and any earlier
            // creation time is lost.
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // Only the first match is taken; if the triple has duplicates, the others stay in
                // place.
                var existingOption = repo.GetConfigurationOptions().FirstOrDefault(option => option.AppName.Equals(appName) 
                                                                                     && option.InstanceName.Equals(instanceName) 
                                                                                     && option.KeyName.Equals(keyName));

                if (existingOption != null)
                {
                    repo.RemoveConfigurationOption(existingOption);
                }

                var newOption = new ConfigurationOption
                {
                    AppName = appName,
                    InstanceName = instanceName,
                    KeyName = keyName,
                    OptionValue = optionValue,
                    CreateTimestamp = System.DateTime.Now,
                    ModifyTimestamp = System.DateTime.Now
                };

                repo.AddOrUpdateDatabaseConfigurationOption(newOption);
            }
        }

        /// <summary>
        /// get ConfigurationOption
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="instanceName"></param>
        /// <param name="keyName"></param>
        public ConfigurationOption GetConfigurationOption(string appName, string instanceName, string keyName)
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // Returns null when no option matches the triple; otherwise the caller receives
                // the whole row, not just its value.
                return repo.GetConfigurationOptions().FirstOrDefault(option => option.AppName.Equals(appName) 
                                                                                     && option.InstanceName.Equals(instanceName) 
                                                                                     && option.KeyName.Equals(keyName));
            }
        }

        /// <summary>
        /// Relay to Portal Auth Key
        /// </summary>
        /// <returns></returns>
        public string GetAuthKey()
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // Reads the same API app and AuthKey key that SiteActivationEngine writes after a
                // successful activation; returns null when no key has been stored yet.
                var authKeyOption = repo.GetConfigurationOptions()
                    .WithAppName("API")
                    .WithInstanceName("CloudGateway")
                    .WithKeyName("AuthKey")
                    .FirstOrDefault();

                return authKeyOption?.OptionValue;
            }
        }

        /// <summary>
        /// Site Id
        /// </summary>
        /// <returns></returns>
        public string GetSiteId()
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // Reads the same app, instance and key that ConfigurationUtilsDataAccess.GetSiteId
                // queries with raw SQL; returns null when the row is absent.
                var siteIdOption = repo.GetConfigurationOptions().FirstOrDefault(option => option.AppName.Equals("API")
                                                                                     && option.InstanceName.Equals("NexusPLSR")
                                                                                     && option.KeyName.Equals("SiteId"));

                return siteIdOption?.OptionValue;
            }
        }

        /// <summary>
        /// GalraNo Version
        /// </summary>
        /// <returns></returns>
        public string GetGalraNoVersion()
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // Versions are sorted newest first by CreateTimestamp and the first with product
                // id PKG is taken, so older PKG rows are ignored once a newer one exists. Returns
                // null when there is no PKG row at all.
                var latestVersion = repo
                    .GetVersions()
                    .OrderByDescending(v => v.CreateTimestamp)
                    .FirstOrDefault(v => v.ProductId.Equals("PKG"));

                return latestVersion?.VersionNumber;
            }
        }

        /// <summary>
        /// remove ConfigurationOption
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="instanceName"></param>
        /// <param name="keyName"></param>
        public void RemoveConfigurationOption(string appName, string instanceName, string keyName)
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                var existingOption = repo.GetConfigurationOptions().FirstOrDefault(option => option.AppName.Equals(appName)
                                                                                     && option.InstanceName.Equals(instanceName)
                                                                                     && option.KeyName.Equals(keyName));

                // Removing an option that does not exist does nothing rather than raising an
                // error.
                if (existingOption != null)
                {
                    repo.RemoveConfigurationOption(existingOption);
                }
            }
        }

        public bool CheckConnection(string connectionString)
        {
            // Any exception from creating or opening the connection becomes false. A successful
            // Open returns true, and the connection is disposed straight away.
            try
            {
                using (var connection = _dbConnectionFactory.Create(connectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
