/*
 * Tracks email verification: a count and date of invalid one-time password attempts, and the email
 * already verified.
 */
using System;

namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public interface IEmailVerification
    {
        public int InvalidOTPAttemptCount { get; set; }
        public DateTime InvalidOTPAttemptDate { get; set; }
        public string VerifiedEmail { get; set; }
    }
}
