using System;

namespace GalraNo.Api.Common
{
    /// <summary>
    /// Interface designed to provide authentication/authorization information to callers of the API.
    /// </summary>
    public interface IAuthContext
    {
        /// <summary>
        /// The unique ID for the user.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// The email address for the user.
        /// </summary>
        string Email { get; }

        /// <summary>
        /// The username for the user.
        /// </summary>
        string Username { get; }

        /// <summary>
        /// The encrypted/hashed user password that is presented as part of the authentication.
        /// </summary>
        string PasswordHash { get; }

        /// <summary>
        /// The user's configured time zone.
        /// </summary>
        string TimeZone { get; }

        /// <summary>
        /// Whether the user's password expired.
        /// </summary>
        bool PasswordExpired { get; }

        /// <summary>
        /// Whether the user's account is presently locked out.
        /// </summary>
        bool AccountLocked { get; }

        /// <summary>
        /// The enterprise ID of the user making the request.
        /// </summary>
        string EnterpriseId { get; set; }

        /// <summary>
        /// The practice ID of the authenticated user.
        /// </summary>
        string PracticeId { get; set; }

        /// <summary>
        /// The location ID of the authenticated user.
        /// </summary>
        Guid LocationId { get; set; }

        /// <summary>
        /// The provider ID of the authenticated user.
        /// </summary>
        Guid ProviderId { get; set; }
    }
}
