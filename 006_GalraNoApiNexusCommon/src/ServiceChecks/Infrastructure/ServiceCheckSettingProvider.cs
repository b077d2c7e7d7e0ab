/*
 * Loads the check settings from ServiceChecks.json in the application's search or base directory.
 * It reads the file through the file system provider and deserializes it with the list converter,
 * filling defaults from the settings' DefaultValue attributes. A missing file, or any read or
 * parse failure, gives null, and the manager then starts with no configured checks.
 */
using System;
using System.Collections.Generic;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using Newtonsoft.Json;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckSettingProvider : IServiceCheckSettingProvider
    {
        private const string ConfigFileName = "ServiceChecks.json";

        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly JsonSerializerSettings _serializerSettings;
        private readonly ILogger _logger;

        public ServiceCheckSettingProvider(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;

            // Populate fills absent properties from DefaultValue attributes, so a setting written
            // as {} gets interval 600, enabled, start immediately and error-state notification.
            _serializerSettings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate };
            _serializerSettings.Converters.Add(new ServiceCheckSettingListConverter(_logger));
        }

        public List<ServiceCheckSetting> GetServiceCheckConfigs()
        {
            // RelativeSearchPath is used when it is set; otherwise the base directory is used.
            var configPath = _fileSystemProvider.Combine(AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory, ConfigFileName);

            List<ServiceCheckSetting> configs;

            if (_fileSystemProvider.FileExists(configPath))
            {
                try
                {
                    configs = JsonConvert.DeserializeObject<ServiceCheckSettingList>(_fileSystemProvider.ReadAllText(configPath), _serializerSettings);
                }
                catch (Exception e)
                {
                    // Only whole-file failures end up here; individual bad entries are already
                    // skipped inside the converter.
                    _logger.Error("Error reading ServiceChecks.json.  Any service check configurations are ignored.");
                    _logger.Error(e);
                    configs = null;
                }
            }
            else
            {
                configs = null;
            }

            return configs;
        }
    }

}
