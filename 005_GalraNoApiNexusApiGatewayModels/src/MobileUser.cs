/*
 * Maps the mobile_user table for any mapper that reads the Table, Column and Key attributes, so
 * each property binds to the snake_case column named in its attribute, while the Required and
 * StringLength attributes limit what validation accepts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  [Table("mobile_user")]
  public class MobileUser
  {
    /// <summary>
    /// Single-column primary key mapped to mobile_user_id, and Column Order 1 ranks it first among
    /// the key columns.
    /// </summary>
    [Key]
    [Required]
    [Column("mobile_user_id", Order = 1)]
    public Guid MobileUserId { get; set; }

    [Column("ng_user_id")]
    public int NgUserId { get; set; }

    /// <summary>
    /// The StringLength values cap name, user name and email at 150, 50 and 75 characters for
    /// validation.
    /// </summary>
    [StringLength(150)]
    [Column("name")]
    public string? Name { get; set; }

    [StringLength(50)]
    [Column("ng_user_name")]
    public string? NgUserName { get; set; }

    [StringLength(75)]
    [Column("ng_email")]
    public string? NgEmail { get; set; }

    [Required]
    [Column("enabled")]
    public bool Enabled { get; set; }

    [Column("site_id")]
    public Guid? SiteId { get; set; }

    [Column("ng_licensed")]
    public bool? NgLicensed { get; set; }

    [Column("ng_licensed_datetime")]
    public DateTime? NgLicensedDatetime { get; set; }

    [Column("create_timestamp")]
    public DateTime? CreateTimestamp { get; set; }

    [Column("created_by")]
    public Guid? CreatedBy { get; set; }

    [Column("modify_timestamp")]
    public DateTime? ModifyTimestamp { get; set; }

    [Column("modified_by")]
    public Guid? ModifiedBy { get; set; }

    [Column("strong_password")]
    public bool? StrongPassword { get; set; }

    [Column("service_terms_agreed")]
    public bool? ServiceTermsAgreed { get; set; }

    [Column("login_defaults_set")]
    public bool? LoginDefaultsSet { get; set; }

    [Column("verification_token")]
    public Guid? VerificationToken { get; set; }

    /// <summary>
    /// Stored as text of at most 50 characters rather than as a DateTime, so any code comparing it
    /// with a time must parse it first.
    /// </summary>
    [StringLength(50)]
    [Column("verification_expiration")]
    public string? VerificationExpiration { get; set; }
  }
}
