/*
 * Maps the nxmd_enterprise table: one row per enterprise, identified by a Guid, with a name, a
 * delete flag, Guid-based audit columns and optional contact and system details.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model;

[Table("nxmd_enterprise")]
public class NxmdEnterprise
{
    [Key]
    [Column("nx_enterprise_id", Order = 1)]
    [Required]
    public Guid nx_enterprise_id { get; set; }

    /// <summary>
    /// Required with empty strings allowed means the name may be blank but not null. Validation
    /// rejects a name longer than 50 characters.
    /// </summary>
    [Column("enterprise_name", TypeName = "varchar")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(50)]
    public string enterprise_name { get; set; }

    [Column("delete_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string delete_ind { get; set; }

    [Column("nx_created_by")]
    [Required]
    public Guid nx_created_by { get; set; }

    [Column("create_timestamp")]
    [Required]
    public DateTime create_timestamp { get; set; }

    [Column("nx_modified_by")]
    [Required]
    public Guid nx_modified_by { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime modify_timestamp { get; set; }

    /// <summary>
    /// Unlike the key, this local five-character enterprise id is optional here, so a row can exist
    /// without one.
    /// </summary>
    [Column("enterprise_id", TypeName = "char")]
    [StringLength(5)]
    public string enterprise_id { get; set; }

    [Column("primary_email", TypeName = "varchar")]
    [StringLength(100)]
    public string primary_email { get; set; }

    [Column("secondary_email", TypeName = "varchar")]
    [StringLength(100)]
    public string secondary_email { get; set; }

    [Column("machine_name", TypeName = "varchar")]
    [StringLength(100)]
    public string machine_name { get; set; }

    [Column("nx_system_id")]
    public Guid? nx_system_id { get; set; }

    /// <summary>
    /// No StringLength is set, so the model puts no length limit on the disclaimer text.
    /// </summary>
    [Column("demographic_disclaimer")]
    public string demographic_disclaimer { get; set; }
}
