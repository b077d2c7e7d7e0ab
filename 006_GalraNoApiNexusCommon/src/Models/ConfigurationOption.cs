/*
 * Maps a row of the configuration_options table, holding one option value per application,
 * instance and key name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.Common.Models
{
	[Table("configuration_options")]
	public class ConfigurationOption
	{
		/// <summary>
		/// These three columns form a composite key in column order 1 to 3. Each may be empty but
		/// not null.
		/// </summary>
		[Key]
		[Column("app_name", Order = 1)]
		[Required(AllowEmptyStrings=true)]
		[StringLength(128)]
		public string AppName { get; set; }
		[Key]
		[Column("instance_name", Order = 2)]
		[Required(AllowEmptyStrings = true)]
		[StringLength(128)]
		public string InstanceName { get; set; }
		[Key]
		[Column("key_name", Order = 3)]
		[Required(AllowEmptyStrings = true)]
		[StringLength(256)]
		public string KeyName { get; set; }
		/// <summary>
		/// The value is optional and may be up to 8000 characters.
		/// </summary>
		[Column("option_value")]
		[StringLength(8000)]
		public string OptionValue { get; set; }
		/// <summary>
		/// The four audit columns are all required.
		/// </summary>
		[Column("created_by")]
		[Required]
		public int CreatedBy { get; set; }
		[Column("create_timestamp")]
		[Required]
		public DateTime CreateTimestamp { get; set; }
		[Column("modified_by")]
		[Required]
		public int ModifiedBy { get; set; }
		[Column("modify_timestamp")]
		[Required]
		public DateTime ModifyTimestamp { get; set; }
	}
}
