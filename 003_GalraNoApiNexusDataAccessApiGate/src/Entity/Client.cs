/*
 * Maps the client table: a company keyed by a Guid, with its name, company number, enabled flag
 * and audit columns. ClientExtensions filters these rows, and MobileLicense and Site rows point
 * back to them through a ClientId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

[Table("client")]
public class Client
{
    [Key]
    [Column("client_id", Order = 1)]
    [Required]
    public Guid ClientId { get; set; }

    [Column("company_name")]
    [Required]
    [StringLength(255)]
    public string CompanyName { get; set; }

    /// <summary>
    /// The company number is stored as text, so the int overload of WithCompanyNumber converts its
    /// argument to a string before comparing.
    /// </summary>
    [Column("company_number")]
    [Required]
    [StringLength(255)]
    public string CompanyNumber { get; set; }

    [Column("enabled")]
    [Required]
    public bool Enabled { get; set; }

    [Column("created_by")]
    [Required]
    public Guid CreatedBy { get; set; }

    /// <summary>
    /// The timestamps are nullable, while the creator and modifier ids are required.
    /// </summary>
    [Column("create_timestamp")]
    public DateTime? CreateTimestamp { get; set; }

    [Column("modified_by")]
    [Required]
    public Guid ModifiedBy { get; set; }

    [Column("modify_timestamp")]
    public DateTime? ModifyTimestamp { get; set; }
}
