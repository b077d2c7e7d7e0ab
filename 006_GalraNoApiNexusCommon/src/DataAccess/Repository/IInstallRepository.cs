/*
 * Disposable repository that exposes installer tables as queryables: configuration options,
 * NxmdPractices, practices, licence master entries and versions. Its only writes are for
 * configuration options, and it also reads the server time.
 */
using System;
using System.Linq;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.DataAccess.Repository
{
    public interface IInstallRepository : IDisposable
    {
        IQueryable<ConfigurationOption> GetConfigurationOptions();
        IQueryable<NxmdPractices> GetNxmdPractices();
        IQueryable<Practice> GetPractices();
        IQueryable<LicenseMasterEntry> GetLicenseMasterEntry();
        void AddOrUpdateDatabaseConfigurationOption(ConfigurationOption configurationOption);
        void RemoveConfigurationOption(ConfigurationOption configurationOption);
        IQueryable<Models.Version> GetVersions();
        DateTime GetServerTime();
    }
}
