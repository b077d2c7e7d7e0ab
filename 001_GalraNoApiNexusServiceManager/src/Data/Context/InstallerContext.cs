/*
 * Maps the installer's SQL Server tables to entity sets and builds its own connection on first use
 * instead of receiving DbContextOptions. When a context instance is configured, OnConfiguring asks
 * the config manager for an API-database connection string, using the injected logger, settings
 * factory and cache, so those must be ready before the first query. OnModelCreating declares
 * composite keys with the fluent API; entities not listed there take their key from annotations.
 * SQL activity goes to the application's logger at debug level, with a set of noisy EF events
 * suppressed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using ILogger = GalraNo.Api.Nexus.ServiceManager.Common.ILogger;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Common;


namespace GalraNo.Api.Nexus.ServiceManager.Data.Context;

public class InstallerContext : DbContext
{
    /// <summary>
    /// These four dependencies are read only in OnConfiguring, to resolve the connection string and
    /// to log.
    /// </summary>
    private readonly ILogger m_Logger;
    private readonly ISettingsFactory m_Settings;
    private readonly IVolatileCache m_Cache;
    private readonly IConfigManager m_ConfigManager;

    /// <summary>
    /// No DbContextOptions parameter, so every provider setting must come from OnConfiguring below.
    /// </summary>
    public InstallerContext(
        ILogger                    logger,
        ISettingsFactory settings,
        IVolatileCache   cache,
        IConfigManager   configManager)
    {
        m_Logger   = logger;
        m_Settings = settings;
        m_Cache    = cache;
        m_ConfigManager = configManager;
    }
    public virtual DbSet<AuditQueue> AuditQueues { get; set; }

    public virtual DbSet<ConfigurationOption> ConfigurationOptions { get; set; }

    public virtual DbSet<Enterprise> Enterprise { get; set; }

    public virtual DbSet<GroupPermission> GroupPermissions { get; set; }

    public virtual DbSet<InterfacePractice> InterfacePractices { get; set; }

    public virtual DbSet<LicenseDetail> LicenseDetails { get; set; }

    public virtual DbSet<LicenseMasterEntry> LicenseMasterEntry { get; set; }

    public virtual DbSet<NxmdEnterprise> NxmdEnterprises { get; set; }

    public virtual DbSet<NxmdPractices> NxmdPractices { get; set; }

    public virtual DbSet<Practice> Practice { get; set; }

    public virtual DbSet<SecurityGroup> SecurityGroups { get; set; }

    public virtual DbSet<SysInfo> SysInfos { get; set; }

    public virtual DbSet<UserGroupXref> UserGroupXrefs { get; set; }

    public virtual DbSet<UserMasterEntry> UserMasterEntry { get; set; }

    public virtual DbSet<UserPreference> UserPreferences { get; set; }

    public virtual DbSet<Model.Version> Versions { get; set; }

    /// <summary>
    /// Runs once per context instance at initialization, so the connection string is resolved again
    /// for each new context.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The IApiDatabase type argument selects which configured database the string is built
            // for.
            var connectionString = m_ConfigManager.CreateConnection<Settings.IApiDatabase>(m_Logger, m_Settings,m_Cache);
            optionsBuilder.UseSqlServer(connectionString);
            // Ignoring these event ids removes them from the LogTo output, so the debug log is
            // left with events such as executed commands rather than every tracking and connection
            // step.
            optionsBuilder
                .ConfigureWarnings(
                    b => b.Ignore(
                        CoreEventId.ContextInitialized,
                        CoreEventId.QueryCompilationStarting,
                        CoreEventId.QueryExecutionPlanned,
                        RelationalEventId.CommandCreating,
                        RelationalEventId.CommandCreated,
                        RelationalEventId.CommandInitialized,
                        RelationalEventId.ConnectionOpening,
                        RelationalEventId.CommandExecuting,
                        CoreEventId.StartedTracking,
                        RelationalEventId.DataReaderClosing,
                        RelationalEventId.ConnectionClosing,
                        CoreEventId.ContextDisposed))
                .LogTo(
                    s =>
                    {
                        // Every event that reaches this callback gets the same prefix, including
                        // non-command messages that were not ignored above.
                        m_Logger.Debug($"Executing SQL: {s}");
                    }, LogLevel.Debug);
        }

    /// <summary>
    /// Fluent HasKey takes precedence over data annotations, and the property order in each
    /// anonymous object sets the key column order.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ConfigurationOption>()
                    .HasKey(m => new { m.AppName, m.InstanceName, m.KeyName });

        modelBuilder.Entity<GroupPermission>()
                    .HasKey(m => new { m.group_id, m.seqno });

        modelBuilder.Entity<InterfacePractice>()
                    .HasKey(m => new { m.external_system_id, m.external_practice_id });

        modelBuilder.Entity<LicenseDetail>()
                    .HasKey(m => new { m.product_id, m.limit_id, m.limit_value });

        // The practice key spans three columns, so two rows may share nx_practice_id when the
        // creator or modifier differs.
        modelBuilder.Entity<NxmdPractices>()
                    .HasKey(m => new { m.nx_practice_id, m.nx_created_by, m.nx_modified_by });

        modelBuilder.Entity<UserGroupXref>()
                    .HasKey(m => new { m.user_id, m.group_id });

        // One preference row per item name for a given enterprise, practice and user; saving the
        // same four values twice is a key conflict.
        modelBuilder.Entity<UserPreference>()
                    .HasKey(m => new
                                 {
                                     m.enterprise_id,
                                     m.practice_id,
                                     m.user_id,
                                     m.item_name
                                 });

        // Versions are keyed by product plus version string, so one product can hold many version
        // rows.
        modelBuilder.Entity<Model.Version>()
                    .HasKey(m => new { m.ProductId, m.VersionNumber });
    }
}
