/*
 * Maps a row of the practice table. The property names repeat the snake_case column names exactly.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.Common.Models
{
	[Table("practice")]
	public class Practice
	{
		/// <summary>
		/// This column is required but is not part of the key; practice_id alone identifies a row.
		/// </summary>
		[Column("enterprise_id")]
		[Required(AllowEmptyStrings = true)]
		[StringLength(5)]
		public string enterprise_id { get; set; }
		[Key]
		[Column("practice_id", Order = 1)]
		[Required(AllowEmptyStrings = true)]
		[StringLength(4)]
		public string practice_id { get; set; }
		[Column("practice_name")]
		[Required(AllowEmptyStrings = true)]
		[StringLength(40)]
		public string practice_name { get; set; }
		/// <summary>
		/// The address and contact columns, through fax, are typed varchar and are all optional.
		/// </summary>
		[Column("address_line_1", TypeName = "varchar")]
		[StringLength(55)]
		public string address_line_1 { get; set; }
		[Column("phone", TypeName = "varchar")]
		[StringLength(10)]
		public string phone { get; set; }
		[Column("address_line_2", TypeName = "varchar")]
		[StringLength(55)]
		public string address_line_2 { get; set; }
		[Column("city", TypeName = "varchar")]
		[StringLength(35)]
		public string city { get; set; }
		[Column("state", TypeName = "varchar")]
		[StringLength(3)]
		public string state { get; set; }
		[Column("zip", TypeName = "varchar")]
		[StringLength(9)]
		public string zip { get; set; }
		[Column("fax", TypeName = "varchar")]
		[StringLength(10)]
		public string fax { get; set; }
		/// <summary>
		/// A single-character indicator that is required but may be empty.
		/// </summary>
		[Column("delete_ind")]
		[Required(AllowEmptyStrings = true)]
		[StringLength(1)]
		public string delete_ind { get; set; }
		/// <summary>
		/// These two columns are nullable, so rows without a lock interval or a country load as
		/// null.
		/// </summary>
		[Column("lock_interval")]
		public int? lock_interval { get; set; }
		[Column("country_id")]
		public Guid? country_id { get; set; }
	}
}
