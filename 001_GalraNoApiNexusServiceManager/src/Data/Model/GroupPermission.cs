/*
 * Maps rows of the gperms table, keyed by group_id and seqno together, so one group can own many
 * numbered entries, each with optional info text of up to 250 characters and creator and modifier
 * ids.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model
{
    [Table("gperms")]
    public class GroupPermission
    {
        [Key]
        [Column("group_id", Order = 1)]
        [Required]
        public int group_id { get; set; }

        [Key]
        [Column("seqno", Order = 2)]
        [Required]
        public int seqno { get; set; }

        [Column("info", TypeName = "varchar")]
        [StringLength(250)]
        public string info { get; set; }

        [Column("created_by")]
        [Required]
        public int created_by { get; set; }

        [Column("modified_by")]
        [Required]
        public int modified_by { get; set; }
    }
}
