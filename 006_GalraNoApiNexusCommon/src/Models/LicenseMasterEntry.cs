/*
 * Maps a row of the license_mstr table. The key is a product id of up to 10 characters, which may
 * be empty but not null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.Common.Models
{
	[Table("license_mstr")]
	public class LicenseMasterEntry
	{
		[Key]
		[Column("product_id", Order = 1)]
		[Required(AllowEmptyStrings = true)]
		[StringLength(10)]
		public string ProductId { get; set; }
		/// <summary>
		/// The license text is optional and may be up to 2000 characters.
		/// </summary>
		[Column("license_key")]
		[StringLength(2000)]
		public string LicenseKey { get; set; }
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
}
