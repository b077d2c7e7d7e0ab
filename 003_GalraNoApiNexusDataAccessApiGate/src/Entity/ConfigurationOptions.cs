/*
 * Maps configuration_options, a key-value store in which each option value is addressed by an
 * application name, an instance name and a key name. ConfigurationOptionsExtensions narrows a
 * query by each of these three parts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

[Table("configuration_options")]
public class ConfigurationOptions
{
    /// <summary>
    /// The three [Key] properties, ordered 1 to 3 by their Column Order, form the row identity
    /// together. The same key name can therefore repeat under another app or instance.
    /// </summary>
    [Key]
    [Column("app_name", Order = 1)]
    [Required]
    [StringLength(128)]
    public string AppName { get; set; }

    [Key]
    [Column("instance_name", Order = 2)]
    [Required]
    [StringLength(128)]
    public string InstanceName { get; set; }

    [Key]
    [Column("key_name", Order = 3)]
    [Required]
    [StringLength(256)]
    public string KeyName { get; set; }

    /// <summary>
    /// The value is optional text of up to 8000 characters and is stored as a string whatever it
    /// represents.
    /// </summary>
    [Column("option_value")]
    [StringLength(8000)]
    public string OptionValue { get; set; }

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
}
