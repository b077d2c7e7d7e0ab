/*
 * Maps mobile_license: a license key issued to a client and optionally tied to one site, with an
 * activation-to-expiration window, a licensed limit, a product id and a deleted flag.
 * MobileLicenseExtensions builds queries over these columns. Its WithActiveLicensesOnly combines
 * the two datetimes and the deleted flag to decide which rows count as active.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

[Table("mobile_license")]
public class MobileLicense
{
    [Key]
    [Column("license_id", Order = 1)]
    [Required]
    public Guid LicenseId { get; set; }

    [Column("client_id")]
    [Required]
    public Guid ClientId { get; set; }

    /// <summary>
    /// Nullable, so a license can exist without a site. Such rows never match WithSiteId.
    /// </summary>
    [Column("site_id")]
    public Guid? SiteId { get; set; }

    [Column("license_key")]
    [Required]
    [StringLength(2000)]
    public string LicenseKey { get; set; }

    [Column("server_name")]
    [StringLength(50)]
    public string ServerName { get; set; }

    [Column("database_name")]
    [StringLength(70)]
    public string DatabaseName { get; set; }

    /// <summary>
    /// A license counts as active when ActivationDatetime is at or before now and
    /// ExpirationDatetime is after now. A row whose expiration equals the current time is therefore
    /// already excluded.
    /// </summary>
    [Column("activation_datetime")]
    [Required]
    public DateTime ActivationDatetime { get; set; }

    [Column("expiration_datetime")]
    [Required]
    public DateTime ExpirationDatetime { get; set; }

    [Column("licensed_limit")]
    [Required]
    public int LicensedLimit { get; set; }

    [Column("created_by")]
    public Guid? CreatedBy { get; set; }

    [Column("create_timestamp")]
    [Required]
    public DateTime CreateTimestamp { get; set; }

    [Column("modified_by")]
    public Guid? ModifiedBy { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime ModifyTimestamp { get; set; }
    
    [Column("product_id")]
    [Required]
    public string ProductId { get; set; }

    /// <summary>
    /// Rows flagged true are left out by WithActiveLicensesOnly whatever their dates.
    /// </summary>
    [Column("deleted")]
    public bool Deleted { get; set; }
}
