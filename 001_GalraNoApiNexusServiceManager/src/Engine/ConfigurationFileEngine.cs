/*
 * Stores an injected logger and defines no behaviour beyond its constructor.
 */
using GalraNo.Api.Nexus.ServiceManager.Common;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class ConfigurationFileEngine : IConfigurationFileEngine
    {
        private readonly ILogger _logger;

        public ConfigurationFileEngine(ILogger logger)
        {
            _logger = logger;
        }
    }
}
