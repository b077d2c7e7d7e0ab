/*
 * Maps the nxmd_practices table, which holds per-practice portal settings. These include contact
 * e-mail, statement delivery, display text such as the welcome message and disclaimers, and
 * single-character feature flags. The key combines the practice Guid with the Guids of the
 * creating and modifying users.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model;

[Table("nxmd_practices")]
public class NxmdPractices
{
    /// <summary>
    /// The three [Key] properties together make up the identity, ordered practice, creator,
    /// modifier. The same nx_practice_id can therefore appear in several rows that differ only in
    /// nx_created_by or nx_modified_by. Setting a different modifier identifies a different row
    /// instead of updating this one.
    /// </summary>
    [Key]
    [Column("nx_practice_id", Order = 1)]
    [Required]
    public Guid nx_practice_id { get; set; }

    [Key]
    [Column("nx_created_by", Order = 2)]
    [Required]
    public Guid nx_created_by { get; set; }

    [Key]
    [Column("nx_modified_by", Order = 3)]
    [Required]
    public Guid nx_modified_by { get; set; }

    /// <summary>
    /// Plain Required, without AllowEmptyStrings, makes validation reject an empty string as well
    /// as null. This applies to every flag and to the practice name where it is marked this way.
    /// </summary>
    [Column("delete_ind", TypeName = "char")]
    [StringLength(1)]
    [Required]
    public string delete_ind { get; set; }

    [Column("create_timestamp")]
    [Required]
    public DateTime create_timestamp { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime modify_timestamp { get; set; }

    [Column("enterprise_id", TypeName = "char")]
    [StringLength(5)]
    public string enterprise_id { get; set; }

    [Column("practice_id", TypeName = "char")]
    [StringLength(4)]
    public string practice_id { get; set; }

    [Column("icon_file", TypeName = "varchar")]
    [StringLength(50)]
    public string icon_file { get; set; }

    [Column("home_link", TypeName = "char")]
    [StringLength(50)]
    public string home_link { get; set; }

    [Column("from_email_alias", TypeName = "varchar")]
    [StringLength(100)]
    public string from_email_alias { get; set; }

    [Column("from_email_address", TypeName = "varchar")]
    [StringLength(100)]
    public string from_email_address { get; set; }

    [Column("stmt_delivery_option", TypeName = "char")]
    [StringLength(1)]
    public string stmt_delivery_option { get; set; }

    [Column("nextmd_enabled", TypeName = "char")]
    [StringLength(1)]
    [Required]
    public string nextmd_enabled { get; set; }

    [Column("practice_name")]
    [StringLength(50)]
    [Required]
    public string practice_name { get; set; }

    /// <summary>
    /// The message and disclaimer columns have no StringLength, so the model sets no limit on their
    /// length.
    /// </summary>
    [Column("welcome_msg")]
    public string welcome_msg { get; set; }

    [Column("apt_disclaimer")]
    public string apt_disclaimer { get; set; }

    [Column("med_rnwl_disclaimer")]
    public string med_rnwl_disclaimer { get; set; }

    [Column("comm_disclaimer")]
    public string comm_disclaimer { get; set; }

    [Column("self_enrl_enabled", TypeName = "char")]
    [StringLength(1)]
    [Required]
    public string self_enrl_enabled { get; set; }

    [Column("appt_req_enabled", TypeName = "char")]
    [StringLength(1)]
    [Required]
    public string appt_req_enabled { get; set; }

    [Column("rt_act_bal_enabled", TypeName = "char")]
    [StringLength(1)]
    [Required]
    public string rt_act_bal_enabled { get; set; }

    [Column("enrol_email_prompt", TypeName = "char")]
    [StringLength(1)]
    [Required]
    public string enrol_email_prompt { get; set; }
}
