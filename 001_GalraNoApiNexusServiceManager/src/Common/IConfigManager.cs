/*
 * Declares one generic factory that returns a DbConnection for a settings type T implementing
 * IDatabaseSettings, given a logger, the settings factory and a volatile cache.
 */
using log4net.Core;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using System.Data.Common;
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public interface IConfigManager
    {
        public DbConnection CreateConnection<T>(ILogger logger, ISettingsFactory settings, IVolatileCache cache) where T:IDatabaseSettings;
    }
}
