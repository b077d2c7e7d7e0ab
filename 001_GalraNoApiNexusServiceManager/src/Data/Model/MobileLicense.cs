using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model
{
    /// <summary>
    /// Entity for the mobile_license table. Every property has a Column attribute, so property
    /// names can change without changing column names.
    /// </summary>
    [Table("mobile_license")]
    public class MobileLicense
    {
        /// <summary>
        /// license_id is the only key column. Order = 1 matters only if the key becomes composite.
        /// </summary>
        [Key]
        [Column("license_id", Order = 1)]
        [Required]
        public Guid license_id { get; set; }

        /// <summary>
        /// Customer
        /// </summary>
        [Required]
        [Column("client_id")]
        public Guid client_id { get; set; }

        /// <summary>
        /// An optional site identifier
        /// </summary>
        [Column("site_id")]
        public Guid? site_id { get; set; }

        /// <summary>
        /// the license key issued by GalraNo
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [StringLength(2000)]
        [Column("license_key")]
        public string license_key { get; set; }

        /// <summary>
        /// Optional: there is no Required attribute, so null passes validation. Values over 50
        /// characters fail validation.
        /// </summary>
        [StringLength(50)]
        [Column("server_name")]
        public string server_name { get; set; }

        /// <summary>
        /// Optional like server_name, but allows up to 70 characters.
        /// </summary>
        [StringLength(70)]
        [Column("database_name")]
        public string database_name { get; set; }

        /// <summary>
        /// the activation date for the license
        /// </summary>
        [Required]
        [Column("activation_datetime")]
        public DateTime activation_datetime { get; set; }

        /// <summary>
        /// Expiration date for the license
        /// </summary>
        [Required]
        [Column("expiration_datetime")]
        public DateTime expiration_datetime { get; set; }

        /// <summary>
        /// The maximum number of continuations for this license
        /// </summary>
        [Required]
        [Column("licensed_limit")]
        public int licensed_limit { get; set; }

        /// <summary>
        /// Audit column: Stores the application user unique identifier that created the given event/row
        /// <remarks>This can be null meaning some system or server execution created the row as opposed
        /// a user through a client application</remarks>
        /// </summary>
        [Column("created_by")]
        public Guid? created_by { get; set; }

        /// <summary>
        /// Audit column: Records the date and time the given record was created
        /// </summary>
        [Required]
        [Column("create_timestamp")]
        public DateTime create_timestamp { get; set; }

        /// <summary>
        /// Audit column: Stores the application user unique identifier that modified the given event/row
        /// <remarks>This can be null meaning some system or server execution created the row as opposed
        /// a user through a client application</remarks>
        /// </summary>
        [Column("modified_by")]
        public Guid? modified_by { get; set; }

        /// <summary>
        /// Audit column: Records the date and time the given record was last modified
        /// </summary>
        [Required]
        [Column("modify_timestamp")]
        public DateTime modify_timestamp { get; set; }

        /// <summary>
        /// SQL Server record timestamp column used for auto-concurrency detection
        /// </summary>
        [Column("row_timestamp")]
        public byte[] row_timestamp { get; set; }
    }
}
