/*
 * Maps the license_detail table, where each row pairs a product id and a limit id with one limit
 * value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model;

[Table("license_detail")]
public class LicenseDetail
{
    [Key]
    [Column("product_id", Order = 1, TypeName = "varchar")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(10)]
    public string product_id { get; set; }

    [Key]
    [Column("limit_id", Order = 2, TypeName = "varchar")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(10)]
    public string limit_id { get; set; }

    /// <summary>
    /// Because limit_value is the third part of the key, one product and limit can hold several
    /// distinct values, but the exact same triple can be stored only once. Each key part accepts an
    /// empty string but not null.
    /// </summary>
    [Key]
    [Column("limit_value", Order = 3, TypeName = "varchar")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(255)]
    public string limit_value { get; set; }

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
