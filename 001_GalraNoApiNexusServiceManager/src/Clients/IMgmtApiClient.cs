using GalraNo.Api.Nexus.Common.Models;
using System;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Clients
{
    /// <summary>
    /// Client for making calls to the Nexus Management API
    /// </summary>
    public interface IMgmtApiClient
    {
        /// <summary>
        /// Get release pool configuration for the product
        /// </summary>
        Task<ProductVersionResponse> GetProductVersionToInstall(string galraNoVersion, string siteId, string productName);

        /// <summary>
        /// Updates the relay client for a given site.
        /// </summary>
        /// <param name="siteId">The site identifier</param>
        public Task<bool> UpdateActiveRelayClient(string siteId, string serverName);

        /// <summary>
        /// Return UTC time
        /// </summary>
        public Task<DateTime?> GetUtcTime();

        /// <summary>
        /// Request cloud service deactivate site
        /// </summary>
        public Task DeactivateSite(string siteId);

        /// <summary>
        /// Send OTP to user's email address
        /// </summary>
        Task<bool> SendOTP(string emailAddress);

        /// <summary>
        /// Verify OTP entered by user
        /// </summary>
        Task<bool> VerifyOTP(string emailAddress, string otp);
    }
}
