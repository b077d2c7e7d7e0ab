using System.Data.Entity;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Nexus.Common.Models;


namespace GalraNo.Api.Nexus.Common.DataAccess.Context
{
    public class InstallContext : DbContext
    {
        public InstallContext(IDatabaseConnectionConfigManager configManager)
            : base(ContextHelper.CreateConnection(configManager.ConnectionString("Main")), true)
        {
            ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this).ObjectContext.CommandTimeout = 120;
        }

        public virtual DbSet<ConfigurationOption> ConfigurationOptions { get; set; }
        public virtual DbSet<LicenseMasterEntry> LicenseMasterEntry { get; set; }
        public virtual DbSet<Version> Versions { get; set; }
        public virtual DbSet<NxmdPractices> NxmdPractices { get; set; }
        public virtual DbSet<Practice> Practices { get; set; }        
    }
}
