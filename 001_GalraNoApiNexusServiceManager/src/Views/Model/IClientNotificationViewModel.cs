/*
 * View model for email verification by one-time password. ValidateEmail starts it, ValidateAndSave
 * checks the typed code, and the three visibilities switch the visible controls.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public interface IClientNotificationViewModel : INotifyPropertyChanged
    {
        public bool Processing { get; }
        public string Email { get; set; }
        public Visibility ValidateEmailVisibility { get; set; }
        public Visibility ValidateAndSaveVisibility { get; set; }
        public Visibility VerifiedCheckMarkVisibility { get; set; }
        public Task NextPage();
        public void Back();
        public void SkipPage();
        public void ValidateAndSave(string otp);
        public void ValidateEmail();
        /// <summary>
        /// Takes the new email, so a changed address can be compared with the verified one.
        /// </summary>
        public void CheckEmailVerificationStatus(string newEmail);
        /// <summary>
        /// The countdown is a display string; OTPResendButton_isEnabled gates the resend button
        /// separately.
        /// </summary>
        public string OTPResendCountdown { get; set; }
        public bool OTPResendButton_isEnabled { get; set; }
    }
}
