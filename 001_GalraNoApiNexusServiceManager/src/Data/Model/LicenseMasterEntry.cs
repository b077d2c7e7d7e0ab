/*
 * Maps the license_mstr table, which holds one row per product id with its license key text and
 * audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model;

[Table("license_mstr")]
public class LicenseMasterEntry
{
    /// <summary>
    /// As the only key, product_id must be unique in each row.
    /// </summary>
    [Key]
    [Column("product_id", Order = 1, TypeName = "varchar")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(10)]
    public string product_id { get; set; }

    /// <summary>
    /// Without Required, license_key may be null, and StringLength caps it at 2000 characters.
    /// </summary>
    [Column("license_key", TypeName = "varchar")]
    [StringLength(2000)]
    public string license_key { get; set; }

    [Column("created_by")]
    [Required]
    public int created_by { get; set; }

    [Column("modified_by")]
    [Required]
    public int modified_by { get; set; }

    [Column("create_timestamp")]
    [Required]
    public DateTime create_timestamp { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime modify_timestamp { get; set; }
}
