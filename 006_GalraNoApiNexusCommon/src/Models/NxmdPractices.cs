/*
 * Maps one row of the nxmd_practices table to an object through data annotations. Table and Column
 * give the database names. Key marks the primary key. Required and StringLength give the rules
 * that validation checks before a row is saved.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.Common.Models
{
    [Table("nxmd_practices")]
    public class NxmdPractices
    {
        /// <summary>
        /// The primary key is composite: this Guid and the next two together identify a row. Column
        /// Order 1 to 3 fixes their sequence, so a lookup by key must supply all three in that
        /// order.
        /// </summary>
        [Key]
		[Column("nx_practice_id", Order = 1)]
		[Required]
		public Guid nx_practice_id { get; set; }

		[Key]
		[Column("nx_created_by", Order = 2)]
		[Required]
		public Guid nx_created_by { get; set; }

		[Key]
		[Column("nx_modified_by", Order = 3)]
		[Required]
		public Guid nx_modified_by { get; set; }

		/// <summary>
		/// A required one-character column; StringLength(1) makes validation reject a longer value
		/// such as two characters.
		/// </summary>
		[Column("delete_ind")]
		[StringLength(1)]
		[Required]
		public string delete_ind { get; set; }

		[Column("create_timestamp")]
		[Required]
		public DateTime create_timestamp { get; set; }

		[Column("modify_timestamp")]
		[Required]
		public DateTime modify_timestamp { get; set; }

		/// <summary>
		/// Optional columns may be null because they lack Required; StringLength still caps them,
		/// for example enterprise_id at 5 characters and practice_id at 4.
		/// </summary>
		[Column("enterprise_id")]
		[StringLength(5)]
		public string enterprise_id { get; set; }

		[Column("practice_id")]
		[StringLength(4)]
		public string practice_id { get; set; }

		[Column("icon_file")]
		[StringLength(50)]
		public string icon_file { get; set; }

		[Column("home_link")]
		[StringLength(50)]
		public string home_link { get; set; }

		[Column("from_email_alias")]
		[StringLength(100)]
		public string from_email_alias { get; set; }

		[Column("from_email_address")]
		[StringLength(100)]
		public string from_email_address { get; set; }

		[Column("stmt_delivery_option")]
		[StringLength(1)]
		public string stmt_delivery_option { get; set; }

		[Column("nextmd_enabled")]
		[StringLength(1)]
		[Required]
		public string nextmd_enabled { get; set; }

		[Column("practice_name")]
		[StringLength(50)]
		[Required]
		public string practice_name { get; set; }

		/// <summary>
		/// These text columns have no StringLength, so validation puts no length limit on them.
		/// </summary>
		[Column("welcome_msg")]
		public string welcome_msg { get; set; }

		[Column("apt_disclaimer")]
		public string apt_disclaimer { get; set; }

		[Column("med_rnwl_disclaimer")]
		public string med_rnwl_disclaimer { get; set; }

		[Column("comm_disclaimer")]
		public string comm_disclaimer { get; set; }

		/// <summary>
		/// Each of these required flags is limited to a single character.
		/// </summary>
		[Column("self_enrl_enabled")]
		[StringLength(1)]
		[Required]
		public string self_enrl_enabled { get; set; }

		[Column("appt_req_enabled")]
		[StringLength(1)]
		[Required]
		public string appt_req_enabled { get; set; }

		[Column("rt_act_bal_enabled")]
		[StringLength(1)]
		[Required]
		public string rt_act_bal_enabled { get; set; }

		[Column("enrol_email_prompt")]
		[StringLength(1)]
		[Required]
		public string enrol_email_prompt { get; set; }
    }
}
