/*
 * Wraps InstallContext. The Get methods hand back its DbSets as IQueryable, so queries run only
 * when the caller enumerates them, and that has to happen before the repository is disposed.
 * Writes to configuration options save at once, and the repository owns the context and disposes
 * it along with itself.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using GalraNo.Api.Nexus.Common.DataAccess.Context;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.DataAccess.Repository
{
    public class InstallRepository : IInstallRepository, IDisposable
    {
        private InstallContext _installContext;

        public InstallRepository(InstallContext installContext)
        {
            _installContext = installContext;
        }

        public IQueryable<ConfigurationOption> GetConfigurationOptions()
        {
            return _installContext.ConfigurationOptions;
        }

        public IQueryable<NxmdPractices> GetNxmdPractices()
        {
            return _installContext.NxmdPractices;
        }

        public IQueryable<Practice> GetPractices()
        {
            return _installContext.Practices;
        }

        public IQueryable<LicenseMasterEntry> GetLicenseMasterEntry()
        {
            return _installContext.LicenseMasterEntry;
        }

        public void AddOrUpdateDatabaseConfigurationOption(ConfigurationOption configurationOption)
        {
            // AddOrUpdate matches on the entity's primary key, inserting when no row matches and
            // updating otherwise; SaveChanges makes each call commit on its own.
            _installContext.ConfigurationOptions.AddOrUpdate(configurationOption);
            _installContext.SaveChanges();
        }

        public void RemoveConfigurationOption(ConfigurationOption configurationOption)
        {
            // Remove needs an entity tracked by this context, such as one read through
            // GetConfigurationOptions; a detached instance throws InvalidOperationException.
            _installContext.ConfigurationOptions.Remove(configurationOption);
            _installContext.SaveChanges();
        }

        public IQueryable<Models.Version> GetVersions()
        {
            return _installContext.Versions;
        }

        public DateTime GetServerTime()
        {
            // GETDATE reads the database server's clock, not this machine's.
            return _installContext.Database.SqlQuery<DateTime>("SELECT GETDATE();").FirstOrDefault();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            // Setting the field to null after disposal makes a second Dispose do nothing.
            if (_installContext != null)
            {
                _installContext.Dispose();
                _installContext = null;
            }
        }
    }
}
