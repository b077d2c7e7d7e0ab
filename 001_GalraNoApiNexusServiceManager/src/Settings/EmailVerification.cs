using System;

namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    /// <summary>
    /// Plain settings container for the e-mail verification: failed one-time-password attempts and
    /// the verified address.
    /// </summary>
    public class EmailVerification : IEmailVerification
    {
        public int InvalidOTPAttemptCount { get; set; }
        public DateTime InvalidOTPAttemptDate { get; set; }
        public string VerifiedEmail { get; set; }
    }
}
