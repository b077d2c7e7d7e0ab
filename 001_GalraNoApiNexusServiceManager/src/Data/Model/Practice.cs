/*
 * Maps the practice table, with the practice id as its single key, plus the enterprise id, the
 * name and a delete flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model;

[Table("practice")]
public class Practice
{
    /// <summary>
    /// Every property uses plain Required, so empty strings fail validation, unlike the
    /// empty-tolerant columns in the other tables.
    /// </summary>
    [Column("enterprise_id", TypeName = "char")]
    [Required]
    [StringLength(5)]
    public string enterprise_id { get; set; }

    [Key]
    [Column("practice_id", TypeName = "char")]
    [Required]
    [StringLength(4)]
    public string practice_id { get; set; }

    [Column("practice_name", TypeName = "varchar")]
    [Required]
    [StringLength(40)]
    public string practice_name { get; set; }

    [Column("delete_ind", TypeName = "char")]
    [Required]
    [StringLength(1)]
    public string delete_ind { get; set; }
}
