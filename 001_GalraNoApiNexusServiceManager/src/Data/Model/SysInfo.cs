/*
 * Maps the sys_info table, whose PascalCase properties are tied to snake_case columns through
 * their Column attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model;

[Table("sys_info")]
public class SysInfo
{
    /// <summary>
    /// lock_interval serves as the key, and DatabaseGenerated(None) means the caller supplies it.
    /// Gcn and both password settings are nullable and may be absent.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column("lock_interval", Order = 1)]
    [Required]
    public int LockInterval { get; set; }

    [Column("gcn")]
    public int? Gcn { get; set; }

    [Column("ng_audit_enabled_ind", TypeName = "char")]
    [Required(AllowEmptyStrings = true)]
    [StringLength(1)]
    public string NGAuditEnabledInd { get; set; }

    [Column("modified_by")]
    [Required]
    public int ModifiedBy { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime ModifyTimestamp { get; set; }

    [Column("pwd_min_len")]
    public int? PwdMinLen { get; set; }

    [Column("pwd_format")]
    public int? PwdFormat { get; set; }
}
