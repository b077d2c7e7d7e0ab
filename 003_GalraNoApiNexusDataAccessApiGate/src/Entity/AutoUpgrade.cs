/*
 * Maps one row of the auto_upgrade table to a plain property bag: a scheduled deployment time,
 * version and product fields, a site identifier and audit columns. Nothing in the class is
 * computed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

[Table("auto_upgrade")]
public class AutoUpgrade
{
    [Key]
    [Column("auto_upgrade_id")]
    public int Id { get; set; }

    [Column("scheduled_deployment_datetime")]
    public DateTime ScheduledDeploymentDate { get; set; }

    [Column("galrano_version")]
    [StringLength(50)]
    public string NgVersion { get; set; }

    [Column("product_version")]
    [StringLength(50)]
    public string ProductVersion { get; set; }

    [Column("product_name")]
    [StringLength(200)]
    public string ProductName { get; set; }

    /// <summary>
    /// Validation requires exactly 36 characters, the length of a hyphenated Guid string. The value
    /// is held as a string here, while MobileLicense keeps its site id as Guid?.
    /// </summary>
    [Column("site_id")]
    [StringLength(36, MinimumLength = 36)]
    public string SiteId { get; set; }

    /// <summary>
    /// The audit user ids here are ints, unlike the Guid ids used by Client and
    /// ConfigurationOptions.
    /// </summary>
    [Column("created_by")]
    public int CreatedBy { get; set; }

    [Column("create_timestamp")]
    public DateTime CreatedOn { get; set; }

    [Column("modified_by")]
    public int ModifiedBy { get; set; }

    [Column("modify_timestamp")]
    public DateTime ModifiedOn { get; set; }
}
