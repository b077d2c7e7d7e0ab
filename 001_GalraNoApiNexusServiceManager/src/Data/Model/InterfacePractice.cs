/*
 * Maps one row of the intrf_practice table, linking a local enterprise and practice pair to a
 * practice identifier held by an external system. Rows are keyed by the external system id and the
 * external practice id together, so the same local ids may appear for more than one system. Most
 * other columns are single-character indicator flags, plus audit, effective-date and patient-index
 * settings. The class has no behaviour: every rule it carries comes from its data-annotation
 * attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model;

[Table("intrf_practice")]
public class InterfacePractice
{
    /// <summary>
    /// AllowEmptyStrings = true lets validation accept an empty string while still rejecting null.
    /// The same pattern recurs on every flag below, and StringLength(5) caps this value at five
    /// characters.
    /// </summary>
    [Column("enterprise_id", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(5)]
    public string enterprise_id { get; set; }

    [Column("practice_id", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(4)]
    public string practice_id { get; set; }

    /// <summary>
    /// The two [Key] properties form a composite key, and Order puts external_system_id first. A
    /// given external practice id can therefore occur once for each external system.
    /// </summary>
    [Key]
    [Column("external_system_id", Order = 1)]
    [Required]
    public int external_system_id { get; set; }

    [Key]
    [Column("external_practice_id", Order = 2, TypeName = "varchar")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(128)]
    public string external_practice_id { get; set; }

    [Column("external_enterprise_id", TypeName = "varchar")]
    [StringLength(128)]
    public string external_enterprise_id { get; set; }

    [Column("export_charge_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string export_charge_ind { get; set; }

    [Column("export_new_patient_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string export_new_patient_ind { get; set; }

    [Column("export_update_patient_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string export_update_patient_ind { get; set; }

    [Column("export_delete_charge_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string export_delete_charge_ind { get; set; }

    [Column("export_encounter_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string export_encounter_ind { get; set; }

    [Column("export_lab_order_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string export_lab_order_ind { get; set; }

    [Column("export_medication_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string export_medication_ind { get; set; }

    /// <summary>
    /// Required has no effect on a non-nullable int or DateTime. An unset value saves as 0 or as
    /// the default DateTime instead of failing validation.
    /// </summary>
    [Column("created_by")]
    [Required]
    public int created_by { get; set; }

    [Column("create_timestamp")]
    [Required]
    public DateTime create_timestamp { get; set; }

    [Column("modified_by")]
    [Required]
    public int modified_by { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime modify_timestamp { get; set; }

    /// <summary>
    /// This column is nullable, so a row may carry no effective date at all.
    /// </summary>
    [Column("effective_date")]
    public DateTime? effective_date { get; set; }

    [Column("patient_synch_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string patient_synch_ind { get; set; }

    [Column("log_enabled_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string log_enabled_ind { get; set; }

    [Column("epm_gen_mrn_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string epm_gen_mrn_ind { get; set; }

    [Column("mpi_ext_sys_issuing_org", TypeName = "char")]
    [StringLength(16)]
    public string mpi_ext_sys_issuing_org { get; set; }

    [Column("mpi_sending_facility", TypeName = "char")]
    [StringLength(16)]
    public string mpi_sending_facility { get; set; }

    [Column("mpi_last_write_check")]
    public int? mpi_last_write_check { get; set; }
    
    [Column("issuing_org", TypeName = "varchar")]
    [StringLength(128)]
    public string issuing_org { get; set; }
}
