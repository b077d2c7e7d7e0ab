/*
 * Maps the security_groups table: a group id with an optional name and description, scoped by
 * enterprise and practice ids that may be empty but not null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model
{
    [Table("security_groups")]
    public class SecurityGroup
    {
        [Column("enterprise_id", TypeName = "char")]
        [Required(AllowEmptyStrings = true)]
        [StringLength(5)]
        public string enterprise_id { get; set; }

        [Column("practice_id", TypeName = "char")]
        [Required(AllowEmptyStrings = true)]
        [StringLength(4)]
        public string practice_id { get; set; }

        /// <summary>
        /// DatabaseGenerated(None) stops the database from assigning this int key. The caller must
        /// set a unique group_id before saving, and a value left unset stays 0.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Column("group_id", Order = 1)]
        [Required]
        public int group_id { get; set; }

        [Column("group_name", TypeName = "varchar")]
        [StringLength(32)]
        public string group_name { get; set; }

        [Column("description", TypeName = "varchar")]
        [StringLength(80)]
        public string description { get; set; }

        [Column("created_by")]
        [Required]
        public int created_by { get; set; }

        [Column("modified_by")]
        [Required]
        public int modified_by { get; set; }
    }
}
