/*
 * Maps the version table with PascalCase properties bound to snake_case columns through Column
 * attributes. The composite key of product and version string is set in InstallerContext.
 * VersionNumber is text, so ordering is lexical: "10.0" sorts before "9.0".
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model ;

[Table("version")]
public class Version
{
    [Key]
    [Column("product_id", Order = 1, TypeName = "char")]
    [StringLength(10)]
    [Required( AllowEmptyStrings=true)]
    public string ProductId { get; set; }

    [Key]
    [Column("version", Order = 2, TypeName = "varchar")]
    [StringLength(20)]
    [Required( AllowEmptyStrings=true)]
    public string VersionNumber { get; set; }

    [Column("description", TypeName = "varchar")]
    [StringLength(80)]
    public string Description { get; set; }

    /// <summary>
    /// One-character deletion indicator; rows are marked here rather than removed by this mapping.
    /// </summary>
    [Column("delete_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string DeleteInd { get; set; }

    [Column("created_by")]
    [Required]
    public int CreatedBy { get; set; }

    [Column("modified_by")]
    [Required]
    public int ModifiedBy { get; set; }

    [Column("create_timestamp")]
    [Required]
    public DateTime CreateTimestamp { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime ModifyTimestamp { get; set; }
}
