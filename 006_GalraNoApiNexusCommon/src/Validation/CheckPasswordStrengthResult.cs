/*
 * Carries the outcome of a password strength check: a status and an accompanying message.
 */
using GalraNo.Api.Nexus.Common.Enums;

namespace GalraNo.Api.Nexus.Common.Validation
{
    public class CheckPasswordStrengthResult
    {
        public CheckPasswordStrengthResultStatus Status { get; set; }

        public string Message { get; set; }
    }
}
