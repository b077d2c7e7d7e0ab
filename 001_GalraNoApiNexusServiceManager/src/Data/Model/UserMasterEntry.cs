/*
 * Maps rows of user_mstr to a user entity through data annotations alone; the context adds no
 * fluent configuration for it. user_id is the single key and is never generated by the database,
 * so callers must assign it before insert. A unique index ties login_id to its enterprise and
 * practice. Many columns are one-character indicators, and dates appear both as DateTime values
 * and as short text columns with no conversion done here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Model ;

/// <summary>
/// Declares a unique index ak_user_mstr1; two rows with the same login_id, enterprise_id and
/// practice_id are rejected by the database.
/// </summary>
[Table("user_mstr")]
[Microsoft.EntityFrameworkCore.Index("login_id", "enterprise_id", "practice_id", Name = "ak_user_mstr1", IsUnique = true)]
public class UserMasterEntry
{
    /// <summary>
    /// Required makes the EF property non-nullable, while AllowEmptyStrings lets validation accept
    /// "" so an empty value is still stored.
    /// </summary>
    [Column("enterprise_id", TypeName = "char")]
    [StringLength(5)]
    [Required( AllowEmptyStrings=true)]
    public string enterprise_id { get; set; }

    /// <summary>
    /// Without Required this column is nullable, unlike enterprise_id.
    /// </summary>
    [Column("practice_id", TypeName = "char")]
    [StringLength(4)]
    public string practice_id { get; set; }

    /// <summary>
    /// Column Order only affects column ordering; with DatabaseGeneratedOption.None an unassigned
    /// user_id inserts as 0 and a second such insert collides on the key.
    /// </summary>
    [Key]
    [Column("user_id", Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Required]
    public int user_id { get; set; }

    [Column("password", TypeName = "varchar")]
    [StringLength(40)]
    public string password { get; set; }

    [Column("employee_num", TypeName = "varchar")]
    [StringLength(12)]
    public string employee_num { get; set; }

    [Column("pin_id", TypeName = "varchar")]
    [StringLength(40)]
    public string pin_id { get; set; }

    [Column("last_name", TypeName = "varchar")]
    [StringLength(18)]
    public string last_name { get; set; }

    [Column("first_name", TypeName = "varchar")]
    [StringLength(13)]
    public string first_name { get; set; }

    [Column("mi", TypeName = "varchar")]
    [StringLength(1)]
    public string mi { get; set; }

    [Column("phone_ext", TypeName = "varchar")]
    [StringLength(5)]
    public string phone_ext { get; set; }

    /// <summary>
    /// Held as text of up to 8 characters rather than a date type, so comparisons are string
    /// comparisons; date_pwd_expires below is a real DateTime?.
    /// </summary>
    [Column("start_date", TypeName = "varchar")]
    [StringLength(8)]
    public string start_date { get; set; }

    [Column("end_date", TypeName = "varchar")]
    [StringLength(8)]
    public string end_date { get; set; }

    /// <summary>
    /// Single-character indicator: null fails validation but an empty string is accepted.
    /// </summary>
    [Column("allow_pswd_change_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string allow_pswd_change_ind { get; set; }

    [Column("email_login_id", TypeName = "varchar")]
    [StringLength(320)]
    public string email_login_id { get; set; }

    [Column("email_password", TypeName = "varchar")]
    [StringLength(8)]
    public string email_password { get; set; }

    [Column("email_profile", TypeName = "varchar")]
    [StringLength(255)]
    public string email_profile { get; set; }

    /// <summary>
    /// Part of the unique index yet not Required, so the column may be null.
    /// </summary>
    [Column("login_id", TypeName = "varchar")]
    [StringLength(20)]
    public string login_id { get; set; }

    [Column("privacy_level")]
    public int? privacy_level { get; set; }

    [Column("provider_id")]
    public Guid? provider_id { get; set; }

    [Column("password_expires_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string password_expires_ind { get; set; }

    [Column("force_new_pwd_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string force_new_pwd_ind { get; set; }

    /// <summary>
    /// Nullable, unlike create_timestamp and modify_timestamp, which must be set because a DateTime
    /// left unassigned stays at its default value.
    /// </summary>
    [Column("date_pwd_expires")]
    public DateTime? date_pwd_expires { get; set; }

    [Column("last_logon_date", TypeName = "varchar")]
    [StringLength(8)]
    public string last_logon_date { get; set; }

    [Column("auth_id", TypeName = "varchar")]
    [StringLength(36)]
    public string auth_id { get; set; }

    [Column("delete_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string delete_ind { get; set; }

    /// <summary>
    /// Audit columns carry no default here; the code that inserts or updates a row must fill
    /// created_by, modified_by and both timestamps.
    /// </summary>
    [Column("created_by")]
    [Required]
    public int created_by { get; set; }

    [Column("create_timestamp")]
    [Required]
    public DateTime create_timestamp { get; set; }

    [Column("modify_timestamp")]
    [Required]
    public DateTime modify_timestamp { get; set; }

    [Column("modified_by")]
    [Required]
    public int modified_by { get; set; }

    [Column("optik_user_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string optik_user_ind { get; set; }

    [Column("deact_invalid_login_user_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string deact_invalid_login_user_ind { get; set; }

    [Column("credentials", TypeName = "varchar")]
    [StringLength(15)]
    public string credentials { get; set; }

    [Column("ldap_username", TypeName = "varchar")]
    [StringLength(50)]
    public string ldap_username { get; set; }

    [Column("ldap_domain", TypeName = "varchar")]
    [StringLength(100)]
    public string ldap_domain { get; set; }

    [Column("ldap_guid", TypeName = "varchar")]
    [StringLength(50)]
    public string ldap_guid { get; set; }

    [Column("ldap_distinguished_name", TypeName = "varchar")]
    [StringLength(500)]
    public string ldap_distinguished_name { get; set; }

    /// <summary>
    /// Property and column both keep the uppercase name LDAP_UPN, unlike the other ldap_ columns.
    /// </summary>
    [Column("LDAP_UPN", TypeName = "varchar")]
    [StringLength(500)]
    public string LDAP_UPN { get; set; }

    [Column("credentialed_staff_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string credentialed_staff_ind { get; set; }

    [Column("credentialed_staff_date")]
    public DateTime? credentialed_staff_date { get; set; }

    [Column("epcsadmin_ind", TypeName = "char")]
    [StringLength(1)]
    public string epcsadmin_ind { get; set; }

    /// <summary>
    /// Mapped as fixed-length char rather than varchar as in last_logon_date, so stored values can
    /// come back space-padded.
    /// </summary>
    [Column("last_auditmsgdate", TypeName = "char")]
    [StringLength(8)]
    public string last_auditmsgdate { get; set; }

    /// <summary>
    /// The Med, Lab and Diag categories each have a required indicator plus nullable effective and
    /// expiry dates below.
    /// </summary>
    [Column("credentialed_staff_Med_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string credentialed_staff_Med_ind { get; set; }

    [Column("credentialed_staff_Lab_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string credentialed_staff_Lab_ind { get; set; }

    [Column("credentialed_staff_Diag_ind", TypeName = "char")]
    [StringLength(1)]
    [Required( AllowEmptyStrings=true)]
    public string credentialed_staff_Diag_ind { get; set; }

    [Column("credentialed_staff_Med_Eff_date")]
    public DateTime? credentialed_staff_Med_Eff_date { get; set; }

    [Column("credentialed_staff_Lab_Eff_date")]
    public DateTime? credentialed_staff_Lab_Eff_date { get; set; }

    [Column("credentialed_staff_Diag_Eff_date")]
    public DateTime? credentialed_staff_Diag_Eff_date { get; set; }

    [Column("credentialed_staff_Med_Exp_date")]
    public DateTime? credentialed_staff_Med_Exp_date { get; set; }

    [Column("credentialed_staff_Lab_Exp_date")]
    public DateTime? credentialed_staff_Lab_Exp_date { get; set; }

    [Column("credentialed_staff_Diag_Exp_date")]
    public DateTime? credentialed_staff_Diag_Exp_date { get; set; }
}
