/*
 * Maps rows of user_pref, holding one text value per named item for a user within an enterprise
 * and practice. The four [Key] properties make up the composite key, whose order InstallerContext
 * sets through fluent HasKey.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model ;

[Table("user_pref")]
public class UserPreference
{
    [Key]
    [Column("enterprise_id", Order = 1, TypeName = "char")]
    [StringLength(5)]
    [Required( AllowEmptyStrings=true)]
    public string enterprise_id { get; set; }

    [Key]
    [Column("practice_id", Order = 2, TypeName = "char")]
    [StringLength(4)]
    [Required( AllowEmptyStrings=true)]
    public string practice_id { get; set; }

    [Key]
    [Column("user_id", Order = 3)]
    [Required]
    public int user_id { get; set; }

    [Key]
    [Column("item_name", Order = 4, TypeName = "varchar")]
    [StringLength(30)]
    [Required( AllowEmptyStrings=true)]
    public string item_name { get; set; }

    /// <summary>
    /// Nullable and up to 255 characters; it is the only non-key, non-audit column.
    /// </summary>
    [Column("item_value", TypeName = "varchar")]
    [StringLength(255)]
    public string item_value { get; set; }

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
}
