/*
 * Maps rows of the audit_queues table. Each row is keyed by an MSMQ server name and holds a queue
 * load count, an optional queue name, and the ids and timestamps of whoever created it and last
 * modified it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model
{
    [Table("audit_queues")]
    public class AuditQueue
    {
        /// <summary>
        /// The key may be an empty string but must not be null.
        /// </summary>
        [Key]
        [Column("msmq_server", Order = 1, TypeName = "varchar")]
        [Required(AllowEmptyStrings = true)]
        [StringLength(100)]
        public string MsmqServer { get; set; }

        [Column("queue_load")]
        [Required]
        public Int32 QueueLoad { get; set; }

        [Column("created_by")]
        [Required]
        public Int32 CreatedBy { get; set; }

        [Column("modified_by")]
        [Required]
        public Int32 ModifiedBy { get; set; }

        [Column("create_timestamp")]
        [Required]
        public DateTime CreateTimestamp { get; set; }

        [Column("modify_timestamp")]
        [Required]
        public DateTime ModifyTimestamp { get; set; }

        [Column("queue_name", TypeName = "varchar")]
        [StringLength(100)]
        public string QueueName { get; set; }
    }
}
