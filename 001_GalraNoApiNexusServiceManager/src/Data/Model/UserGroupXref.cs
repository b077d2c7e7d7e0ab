/*
 * Maps user_group_xref, linking user ids to group ids. The two-part key lets a user join many
 * groups but each pairing only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model
{
    [Table("user_group_xref")]
    public class UserGroupXref
    {
        [Key]
        [Column("user_id", Order = 1)]
        [Required]
        public int user_id { get; set; }

        [Key]
        [Column("group_id", Order = 2)]
        [Required]
        public int group_id { get; set; }
    }
}
