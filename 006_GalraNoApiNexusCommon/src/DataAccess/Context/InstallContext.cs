/*
 * Entity Framework 6 context for the Main database, read and written by InstallRepository. It
 * builds its own SqlConnection from the configured connection string and passes true, so the
 * context owns that connection and disposes it. Every command gets a 120-second timeout.
 */
using System.Data.Entity;
using GalraNo.Api.Common;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Nexus.Common.Models;


namespace GalraNo.Api.Nexus.Common.DataAccess.Context
{
    public class InstallContext : DbContext
    {
        /// <summary>
        /// EF6's SQL Server provider works on System.Data.SqlClient, so the connection ContextHelper
        /// makes (Microsoft.Data.SqlClient) lends only its connection string.
        /// </summary>
        public InstallContext(IDatabaseConnectionConfigManager configManager)
            : base(new System.Data.SqlClient.SqlConnection(ContextHelper.CreateConnection(configManager.ConnectionString("Main")).ConnectionString), true)
        {
            ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this).ObjectContext.CommandTimeout = 120;
        }

        /// <summary>
        /// The only set that InstallRepository writes to; the others are only read there.
        /// </summary>
        public virtual DbSet<ConfigurationOption> ConfigurationOptions { get; set; }
        public virtual DbSet<LicenseMasterEntry> LicenseMasterEntry { get; set; }
        /// <summary>
        /// Version resolves to the Models type because this file does not import System;
        /// InstallRepository does import System, so it writes Models.Version.
        /// </summary>
        public virtual DbSet<Version> Versions { get; set; }
        public virtual DbSet<NxmdPractices> NxmdPractices { get; set; }
        public virtual DbSet<Practice> Practices { get; set; }        
    }
}
