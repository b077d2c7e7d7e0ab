/*
 * Maps one row of the site table to a class through data annotations, keyed by the SiteId Guid and
 * linked to its client by ClientId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity
{
    [Table("site")]
    public class Site
    {
        [Key]
        [Column("site_id", Order = 1)]
        [Required]
        public Guid SiteId { get; set; }

        [Column("client_id")]
        [Required]
        public Guid ClientId { get; set; }

        [Column("server_name")]
        [StringLength(50)]
        public string ServerName { get; set; }

        [Column("database_name")]
        [StringLength(70)]
        public string DatabaseName { get; set; }

        [Column("enabled")]
        [Required]
        public bool Enabled { get; set; }

        /// <summary>
        /// CreatedBy and ModifiedBy are required non-nullable Guids, unlike the nullable
        /// timestamps, so a new Site stores Guid.Empty unless they are assigned.
        /// </summary>
        [Column("created_by")]
        [Required]
        public Guid CreatedBy { get; set; }

        [Column("create_timestamp")]
        public DateTime? CreateTimestamp { get; set; }

        [Column("modified_by")]
        [Required]
        public Guid ModifiedBy { get; set; }

        [Column("modify_timestamp")]
        public DateTime? ModifyTimestamp { get; set; }

        [Column("description")]
        [StringLength(1000)]
        public string Description { get; set; }

        /// <summary>
        /// Stored as a string of up to 50 characters, not as a Guid.
        /// </summary>
        [Column("active_relay_client")]
        [StringLength(50)]
        public string ActiveRelayClient { get; set; }
    }
}
