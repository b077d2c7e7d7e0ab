/*
 * Works against a database named by an explicit connection string. It tests whether the connection
 * works and derives a site id from the server, the database and a gcn value. If the stored id
 * differs, it writes the new id back to the database's configuration options.
 * IInstanceFreeRepository does all data access, ISiteIdProvider generates the id and
 * IConfigurationUtils splits the connection string.
 */
using System;
using GalraNo.Api.Nexus.Common;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Validation;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Repository;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class InstanceFreeEngine : IInstanceFreeEngine
    {
        private readonly ILogger _logger;
        private readonly IInstanceFreeRepository _instanceFreeRepository;
        private readonly ISiteIdProvider _siteIdProvider;
        private readonly IConfigurationUtils _utils;

        public InstanceFreeEngine(ILogger logger,
                                    IInstanceFreeRepository instanceFreeRepository,
                                    ISiteIdProvider siteIdProvider,
                                    IConfigurationUtils utils)
        {
            _logger = logger;
            _instanceFreeRepository = instanceFreeRepository;
            _siteIdProvider = siteIdProvider;
            _utils = utils;
        }

        /// <summary>
        /// Attempts to connect to the SQL server with the provided connection string.
        /// </summary>
        /// <param name="connectionString">Connection string to attempt to connect with.</param>
        /// <returns>True if Engine is able to connect to SQL Database or False if the Engine is not able to connect successfully.</returns>
        public bool CheckConnection(string connectionString)
        {
            try
            {
                // Any exception from the repository is logged and returned as false, so callers
                // see a refused connection and a thrown error the same way.
                return _instanceFreeRepository.CheckConnection(connectionString);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the stored site id and gcn first, then generates the id again from the licensed
        /// server name and the database taken from connectionString.
        /// </summary>
        public string GetSiteId(string connectionString)
        {
            var siteId = _instanceFreeRepository.GetSiteId(connectionString);
            var gcn = _instanceFreeRepository.GetGcn(connectionString);

            using (var connectionComponents = _utils.GetDatabaseConnectionComponents(connectionString))
            {
                var generatedSiteID = _siteIdProvider.GenerateSiteId(
                    connectionComponents.LicensedServerName, connectionComponents.Database, gcn).ToString();

                // The comparison ignores case, so ABC and abc count as equal and nothing is
                // written. On a mismatch, including a missing stored id, the generated value is
                // saved under API / NexusPLSR / SiteId. The generated id is returned either way.
                if (!generatedSiteID.Equals(siteId, StringComparison.OrdinalIgnoreCase))
                    AddOrUpdateDatabaseConfigurationOption("API", "NexusPLSR", "SiteId", generatedSiteID, connectionString);

                return generatedSiteID;
            }
        }

        private void AddOrUpdateDatabaseConfigurationOption(string appName, string instanceName, string keyName, string optionValue, string connectionString)
        {
            Check.Argument.IsNotNullOrWhiteSpace(appName, nameof(appName));
            Check.Argument.IsNotNullOrWhiteSpace(instanceName, nameof(instanceName));
            Check.Argument.IsNotNullOrWhiteSpace(keyName, nameof(keyName));
            Check.Argument.IsNotNullOrWhiteSpace(optionValue, nameof(optionValue));
            Check.Argument.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));

            // Both timestamps are set to the local time of this call, even when the repository
            // ends up updating an option that already exists.
            var config = new ConfigurationOption
            {
                AppName = appName,
                InstanceName = instanceName,
                KeyName = keyName,
                OptionValue = optionValue,
                CreateTimestamp = DateTime.Now,
                ModifyTimestamp = DateTime.Now
            };
            _instanceFreeRepository.AddOrUpdateDatabaseConfigurationOption(connectionString, config);
        }

    }
}
