/*
 * Maps one setting from the configuration_options table. A setting is identified by its
 * application name, instance name and key name together, and holds an optional value of up to 8000
 * characters plus created and modified audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model
{
    [Table("configuration_options")]
    public class ConfigurationOption
    {
        /// <summary>
        /// The three key columns form one composite key in the sequence set by Order, so each app,
        /// instance and key combination appears once. Each part may be an empty string but not
        /// null.
        /// </summary>
        [Key]
        [Column("app_name", Order = 1, TypeName = "varchar")]
        [Required(AllowEmptyStrings = true)]
        [StringLength(128)]
        public string AppName { get; set; }

        [Key]
        [Column("instance_name", Order = 2, TypeName = "varchar")]
        [Required(AllowEmptyStrings = true)]
        [StringLength(128)]
        public string InstanceName { get; set; }

        [Key]
        [Column("key_name", Order = 3, TypeName = "varchar")]
        [Required(AllowEmptyStrings = true)]
        [StringLength(256)]
        public string KeyName { get; set; }

        [Column("option_value", TypeName = "varchar")]
        [StringLength(8000)]
        public string OptionValue { get; set; }

        [Column("created_by")]
        [Required]
        public Int32 CreatedBy { get; set; }

        [Column("create_timestamp")]
        [Required]
        public DateTime CreateTimestamp { get; set; }

        [Column("modified_by")]
        [Required]
        public Int32 ModifiedBy { get; set; }

        [Column("modify_timestamp")]
        [Required]
        public DateTime ModifyTimestamp { get; set; }
    }
}
