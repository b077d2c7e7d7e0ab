/*
 * Maps the enterprise table: a five-character enterprise_id as the key, a required name of up to
 * 40 characters, and a one-character delete_ind column that EnterpriseExtensions filters on.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model
{
    [Table("enterprise")]
    public class Enterprise
    {
        [Key]
        [Column("enterprise_id", TypeName = "char")]
        [Required]
        [StringLength(5)]
        public string enterprise_id { get; set; }

        [Column("enterprise_name", TypeName = "varchar")]
        [Required]
        [StringLength(40)]
        public string enterprise_name { get; set; }

        [Column("delete_ind", TypeName = "char")]
        [Required]
        [StringLength(1)]
        public string delete_ind { get; set; }
    }
}
