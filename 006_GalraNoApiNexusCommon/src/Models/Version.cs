/*
 * Maps a row of the version table. The key is the product id and the version number together, and
 * the VersionNumber property maps the version column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.Common.Models
{
	[Table("version")]
	public class Version
	{
		/// <summary>
		/// This is a composite key: product_id first, then version. Both parts may be empty but not
		/// null.
		/// </summary>
		[Key]
		[Column("product_id", Order = 1)]
		[Required(AllowEmptyStrings = true)]
		[StringLength(10)]
		public string ProductId { get; set; }
		[Key]
		[Column("version", Order = 2)]
		[Required(AllowEmptyStrings = true)]
		[StringLength(20)]
		public string VersionNumber { get; set; }
		[Column("description")]
		[StringLength(80)]
		public string Description { get; set; }
		/// <summary>
		/// A required single-character indicator that may be empty.
		/// </summary>
		[Column("delete_ind")]
		[Required(AllowEmptyStrings = true)]
		[StringLength(1)]
		public string DeleteInd { get; set; }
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
