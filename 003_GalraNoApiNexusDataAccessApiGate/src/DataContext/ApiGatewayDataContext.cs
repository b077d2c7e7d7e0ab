/*
 * EF Core context for the API gateway's SQL Server database, with one set per table. The
 * connection string is looked up by name through the config manager when EF first configures the
 * context. The read-only and writable contexts differ only in the connection name they pass.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext
{
	public class ApiGatewayDataContext : DbContext
	{
		private readonly IDatabaseConnectionConfigManager m_ConfigManager;
		private readonly string m_ConnectionName;

		public ApiGatewayDataContext(IDatabaseConnectionConfigManager configManager, string connectionName)
			: base()
		{
			m_ConfigManager = configManager;
			m_ConnectionName = connectionName;
		}

		public DbSet<Client> Clients { get; set; }

		public DbSet<MobileLicense> MobileLicenses { get; set; }

		public DbSet<Site> Sites { get; set; }

		public DbSet<MobileUser> MobileUsers { get; set; }

		public DbSet<ConfigurationOptions> ConfigurationOptions { get; set; }

		public DbSet<AdminUser> Admins { get; set; }

		public virtual DbSet<AutoUpgrade> AutoUpgrades { get; set; }

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			// This runs on first use, so a bad connection name fails then rather than in the
			// constructor.
			optionsBuilder.UseSqlServer(ContextHelper.CreateConnection(m_ConfigManager.ConnectionString(m_ConnectionName)));
		}

		protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This is a composite key: AppName, InstanceName and KeyName together identify a row.
            modelBuilder.Entity<ConfigurationOptions>()
                .HasKey(m => new { m.AppName, m.InstanceName, m.KeyName });
        }
    }
}
