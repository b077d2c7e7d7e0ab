/*
 * Maps one row of the mobile_user table to a class through data annotations, keyed by the
 * MobileUserId Guid. Column names, maximum string lengths and required flags are set per property,
 * and most flags and timestamps are nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity
{
    [Table("mobile_user")]
    public class MobileUser
    {
        /// <summary>
        /// Required and non-nullable, so a new object holds Guid.Empty until it is assigned.
        /// </summary>
        [Key]
        [Column("mobile_user_id", Order = 1)]
        [Required]
        public Guid MobileUserId { get; set; }

        [Column("ng_user_id")]
        public int NgUserId { get; set; }

        [Column("name")]
        [StringLength(150)]
        public string Name { get; set; }

        [Column("ng_user_name")]
        [StringLength(50)]
        public string NgUserName { get; set; }

        [Column("ng_email")]
        [StringLength(350)]
        public string NgEmail { get; set; }

        [Column("enabled")]
        [Required]
        public bool Enabled { get; set; }

        /// <summary>
        /// Nullable, so a user row may have no site.
        /// </summary>
        [Column("site_id")]
        public Guid? SiteId { get; set; }

        [Column("ng_licensed")]
        public bool? NgLicensed { get; set; }

        [Column("ng_licensed_datetime")]
        public DateTime? NgLicensedDatetime { get; set; }

        [Column("create_timestamp")]
        public DateTime? CreateTimestamp { get; set; }

        [Column("created_by")]
        public Guid? CreatedBy { get; set; }

        [Column("modify_timestamp")]
        public DateTime? ModifyTimestamp { get; set; }

        [Column("modified_by")]
        public Guid? ModifiedBy { get; set; }

        [Column("strong_password")]
        public bool? StrongPassword { get; set; }

        [Column("service_terms_agreed")]
        public bool? ServiceTermsAgreed { get; set; }

        [Column("login_defaults_set")]
        public bool? LoginDefaultsSet { get; set; }

        [Column("verification_token")]
        public Guid? VerificationToken { get; set; }

        /// <summary>
        /// The expiration is held as a string of up to 50 characters, not a DateTime, so any
        /// comparison must parse it first.
        /// </summary>
        [Column("verification_expiration")]
        [StringLength(50)]
        public string VerificationExpiration { get; set; }

        /// <summary>
        /// Counter and level are plain ints, so a new object starts at 0 unless they are set.
        /// </summary>
        [Column("lockout_counter")]
        public int LockoutCounter { get; set; }

        /// <summary>
        /// Null when no lockout time is recorded.
        /// </summary>
        [Column("lockout_expiration_datetime")]
        public DateTime? LockoutExpirationDateTime { get; set; }

        [Column("lockout_level")]
        public int LockoutLevel { get; set; }
    }
}
