/*
 * Drives an installer page where the client's notification email is shown, verified with a
 * one-time password when it changes, and saved. Initialize loads the verification settings for the
 * current cache instance and fills Email from the stored verified address or, failing that, from
 * the site record. ValidateEmail sends an OTP and starts a 30-second resend countdown.
 * ValidateAndSave checks the OTP, counting failures per day in the shared settings object, and on
 * success calls NextPage, which runs Save and moves to the next page. Initialize must run first,
 * because the other calls read the settings object, original address and site values it sets.
 */
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.ServiceManager.Clients;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class ClientNotificationViewModel : IClientNotificationViewModel, IViewModelInitializer<string>
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Single error channel for the page: validation, network and save failures all write their
        /// text here, and an empty string means no error.
        /// </summary>
        private string _errors;
        private string _successMessage;
        private bool _processing;
        private string _message;
        private string _siteId;
        private string _authKey;
        private string _email;
        /// <summary>
        /// Address as loaded by Initialize. A non-blank Email equal to it counts as already
        /// verified, both for the check mark and in Save.
        /// </summary>
        private string _existingEmailAddress;
        /// <summary>
        /// Set to true only after VerifyOTP succeeds in ValidateAndSave. Initialize resets it, so
        /// each visit to the page starts unverified.
        /// </summary>
        private bool _isEmailVerified;
        /// <summary>
        /// Holds VerifiedEmail plus the date and count of invalid OTP attempts. It is written back
        /// to settings after every failed OTP and every save.
        /// </summary>
        private IEmailVerification _emailVerificationOTPSettings;
        private readonly ISiteActivationManager _siteActivationManager;
        private readonly ISiteManager _siteManager;
        private readonly IDatabaseEngine _databaseEngine;
        private readonly INavigationProvider _navigation;
        private Visibility _validateEmailVisibility = Visibility.Hidden;
        private Visibility _validateAndSaveVisibility = Visibility.Hidden;
        private Visibility _verifiedCheckMarkVisibility = Visibility.Hidden;
        private readonly IMgmtApiClient _managementApiClient;
        private readonly IVolatileCache _cache;
        private readonly ISettingsFactory _settings;
        /// <summary>
        /// Applied both before sending and before checking an OTP. Once today's count reaches 5,
        /// both are refused until the stored attempt date is no longer today.
        /// </summary>
        private const int MAXIMUM_INVALID_OTP_ATTEMPTS_PER_DAY = 5;

        /// <summary>
        /// Null until the first successful send. A new timer is created on each successful SendOTP.
        /// </summary>
        private DispatcherTimer? _dispatcherTimer;
        /// <summary>
        /// Seconds left in the resend countdown. It starts at 30 and drops by one on each tick.
        /// </summary>
        private TimeSpan _time;
        private string _otpResendCountdown;
        private bool _otpResendButton_isEnabled;
        private readonly INewEnvironment _newEnvironment;

        public ClientNotificationViewModel(ILogger logger,
            ISiteActivationManager siteActivationManager,
            IDatabaseEngine databaseEngine,
            INavigationProvider navigationProvider,
            ISiteManager siteManager,
            IMgmtApiClient managementApiClient,
            IVolatileCache cache,
            ISettingsFactory settings,
            INewEnvironment newEnvironment)
        {
            _logger = logger;
            _siteActivationManager = siteActivationManager;
            _siteManager = siteManager;
            _databaseEngine = databaseEngine;
            _navigation = navigationProvider;
            _managementApiClient = managementApiClient;
            _cache = cache;
            _settings = settings;
            _newEnvironment= newEnvironment;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Errors { get => _errors; set { _errors = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Errors))); } }

        public bool Processing { get => _processing; set { _processing = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Processing))); } }

        public string Message { get => _message; set { _message = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message))); } }

        public string SuccessMessage { get => _successMessage; set { _successMessage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SuccessMessage))); } }

        public string Email { get => _email; set { _email = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email))); } }

        public string OTPResendCountdown { get => _otpResendCountdown; set { _otpResendCountdown = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OTPResendCountdown))); } }

        public bool OTPResendButton_isEnabled { get => _otpResendButton_isEnabled; set { _otpResendButton_isEnabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OTPResendButton_isEnabled))); } }

        public Visibility ValidateEmailVisibility { get => _validateEmailVisibility; set { _validateEmailVisibility = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidateEmailVisibility))); } }

        public Visibility ValidateAndSaveVisibility { get => _validateAndSaveVisibility; set { _validateAndSaveVisibility = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidateAndSaveVisibility))); } }

        public Visibility VerifiedCheckMarkVisibility { get => _verifiedCheckMarkVisibility; set { _verifiedCheckMarkVisibility = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VerifiedCheckMarkVisibility))); } }

        /// <summary>
        /// The data arguments are not read. Because the method is async void, callers cannot await
        /// it, so every failure is caught here and shown through Errors.
        /// </summary>
        public async void Initialize(params string[] data)
        {
            // Records whether an error was reported, so the finally block knows whether it may
            // clear Errors.
            bool errors = false;

            Errors = string.Empty;
            SuccessMessage = string.Empty;
            _isEmailVerified = false;

            Processing = true;

            try
            {
                // Must come before GetClientEmail, which reads VerifiedEmail from this object.
                _emailVerificationOTPSettings = _settings.GetOrCreateSetting<IEmailVerification>(_cache.InstanceName);

                ValidateEmailVisibility = Visibility.Visible;
                ValidateAndSaveVisibility = Visibility.Hidden;

                // With ConfigureAwait(false), the statements after this await may run on a
                // thread-pool thread rather than the caller's context.
                string email = await GetClientEmail().ConfigureAwait(false);
                // A site record that could not be read is reported through Errors, which stays.
                errors = !string.IsNullOrEmpty(Errors);

                Email = email;
                _existingEmailAddress = Email;

                CheckEmailVerificationStatus(Email);
                OTPResendCountdown = "Resend OTP";

                Processing = false;
            }
            catch (Exception e)
            {
                Processing = false;
                Errors = e.Message;
                errors = true;

                _logger.Error(e);
            }
            finally
            {
                // Errors is cleared only when neither the site lookup nor an exception reported a
                // problem.
                if (!errors)
                {
                    Errors = string.Empty;
                }
            }
        }

        /// <summary>
        /// Save runs inside Task.Run and is blocked on with Result. A failure thrown in Save
        /// therefore reaches the catch wrapped in an AggregateException, and Errors shows that
        /// wrapper's message.
        /// </summary>
        public async Task NextPage()
        {
            Processing = true;

            bool hasSucceeded = false;

            try
            {
                SuccessMessage = string.Empty;

                await Task.Run(() =>
                {
                    hasSucceeded = Save().Result;
                });
            }
            catch (Exception e)
            {
                Errors = e.Message;
                _logger.Error(e);
            }
            finally
            {
                // Processing is cleared first in every case. Only on success is it set again
                // around the navigation call.
                Processing = false;

                if (hasSucceeded)
                {
                    Processing = true;

                    Errors = string.Empty;

                    _navigation.Load<DSNConnectionString, string>(nameof(IApiParentNodeStatusViewModel));

                    Processing = false;
                }
            }
        }

        /// <summary>
        /// Returns to the Licensing page, passing the "skip" argument, and then loads the
        /// service-account page, in that order.
        /// </summary>
        public void Back()
        {
            Processing = true;

            _navigation.Back<Licensing, string>(nameof(IApiParentNodeStatusViewModel), "skip");
            _navigation.Load<ServiceAccountConfiguration>();

            Processing = false;
        }

        /// <summary>
        /// Moves on without calling Save, so nothing typed on this page is stored. The navigation
        /// call is sent back to the application dispatcher from the worker task.
        /// </summary>
        public async void SkipPage()
        {
            Processing = true;

            await Task.Run(() =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    _navigation.Load<DSNConnectionString, string>(nameof(IApiParentNodeStatusViewModel));
                });
            });

            Processing = false;
        }

        /// <summary>
        /// Resend stays disabled while sending. It is re-enabled only when the send fails; after a
        /// success, the countdown timer re-enables it.
        /// </summary>
        public async void ValidateEmail()
        {
            Processing = true;

            try
            {
                OTPResendButton_isEnabled = false;

                // A null Email makes Regex.IsMatch throw ArgumentNullException, which ends in the
                // catch below.
                if (!IsValidEmail(Email))
                {
                    Errors = "Invalid email format, please provide valid email address";
                    Processing = false;
                    return;
                }

                bool result = await SendOTP(Email);

                // After a successful send, the validate button gives way to the validate-and-save
                // button, which takes the OTP.
                if (result)
                {
                    ValidateEmailVisibility = Visibility.Hidden;
                    ValidateAndSaveVisibility = Visibility.Visible;
                }
                else
                {
                    OTPResendButton_isEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Errors = ex.Message;
                _logger.Error(ex);
            }

            Processing = false;
        }

        public async void ValidateAndSave(string otp)
        {
            SuccessMessage = string.Empty;
            Processing = true;

            try
            {
                if (string.IsNullOrWhiteSpace(otp))
                {
                    Errors = "Please enter OTP";
                    Processing = false;
                    return;
                }

                // Same cap as in SendOTP. For example, with four failures today the attempt is
                // allowed; a fifth failure makes the count 5, and the next call stops here.
                if (_emailVerificationOTPSettings.InvalidOTPAttemptDate == DateTime.Today.Date && _emailVerificationOTPSettings.InvalidOTPAttemptCount >= MAXIMUM_INVALID_OTP_ATTEMPTS_PER_DAY)
                {
                    Errors = $"Maximum invalid OTP attempts ({MAXIMUM_INVALID_OTP_ATTEMPTS_PER_DAY}) per day already reached";
                    Processing = false;
                    return;
                }

                bool result = await IsValidOTP(Email, otp);

                if (!result)
                {
                    Errors = "Invalid One-Time Password";

                    string instanceName = _cache.InstanceName;

                    // On the same day the count rises up to the cap. On any other day the date is
                    // reset and the count starts again at 1. For example, if the last failure was
                    // yesterday with count 5, today's first failure sets the count to 1.
                    if (_emailVerificationOTPSettings.InvalidOTPAttemptDate == DateTime.Today.Date)
                    {
                        if (_emailVerificationOTPSettings.InvalidOTPAttemptCount < MAXIMUM_INVALID_OTP_ATTEMPTS_PER_DAY)
                        {
                            _emailVerificationOTPSettings.InvalidOTPAttemptCount++;
                        }

                    }
                    else
                    {
                        _emailVerificationOTPSettings.InvalidOTPAttemptDate = DateTime.Today.Date;
                        _emailVerificationOTPSettings.InvalidOTPAttemptCount = 1;
                    }

                    // The instance copy is stored only when a name exists, but SaveSettings is
                    // called either way.
                    if (!string.IsNullOrWhiteSpace(instanceName))
                    {
                        _settings.StoreSettingInstance(_emailVerificationOTPSettings, instanceName);
                    }

                    _settings.SaveSettings();

                    Processing = false;
                    return;
                }

                _isEmailVerified = true;
                // Save accepts a changed address here only because _isEmailVerified was set just
                // above.
                await NextPage();
            }
            catch (Exception ex)
            {
                Errors = ex.Message;
                _logger.Error(ex);
                Processing = false;
            }
        }

        public void CheckEmailVerificationStatus(string newEmail)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(newEmail) && newEmail == _existingEmailAddress)
                {
                    VerifiedCheckMarkVisibility = Visibility.Visible;
                }
                else
                {
                    VerifiedCheckMarkVisibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Errors = ex.Message;
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Sets _siteId and _authKey, which Save later uses for the remote update. A locally stored
        /// verified address takes priority over the site lookup.
        /// </summary>
        private async Task<string> GetClientEmail()
        {
            _siteId = _databaseEngine.GetSiteId();
            _authKey = _siteActivationManager.GetAuthorizationKey();

            if (string.IsNullOrWhiteSpace(_emailVerificationOTPSettings.VerifiedEmail))
            {
                var site = await _siteManager.GetSiteById(_siteId, _authKey).ConfigureAwait(false);

                // A missing site leaves a message in Errors, which Initialize then keeps visible,
                // and returns an empty address.
                if (site is null)
                {
                    Errors = "Not able to fetch the configured email, please refer to the logs for more details";
                    return string.Empty;
                }

                return site.ClientEmail ?? string.Empty;
            }

            return _emailVerificationOTPSettings.VerifiedEmail;
        }

        private async Task<bool> Save()
        {
            // An empty address is allowed only after the user confirms. On Yes, Email becomes null
            // and null is stored as VerifiedEmail.
            if (string.IsNullOrWhiteSpace(Email))
            {
                var result = InstallerMessageBox.ShowMessage("You will not receive email notifications if email address is not entered. Are you sure want to continue?", "Email not configured", MessageBoxButtons.YesNo, false, null);

                if (result == DialogResult.No)
                {
                    return false;
                }

                Email = null;
            }
            else
            {
                if (!IsValidEmail(Email))
                {
                    Errors = "Invalid email format, please provide valid email address";
                    return false;
                }

                // A changed address must have passed OTP verification in this session; the
                // original address skips the check.
                if (Email != _existingEmailAddress && !_isEmailVerified)
                {
                    Errors = "To save the data, please verify the email";
                    return false;
                }
            }

            // The local setting is written before any remote call, so a remote failure below still
            // leaves it updated.
            _emailVerificationOTPSettings.VerifiedEmail = Email;

            string instanceName = _cache.InstanceName;

            if (!string.IsNullOrWhiteSpace(instanceName))
            {
                _settings.StoreSettingInstance(_emailVerificationOTPSettings, instanceName);
            }

            _settings.SaveSettings();

            // The remote update is skipped when AddNewEnvironment is set or _authKey is null. In
            // both cases the method returns true after the local save.
            if (!_newEnvironment.AddNewEnvironment)
            {
                if (_authKey != null)
                {
                    // The site id must parse as a Guid; otherwise the failure is logged and the
                    // save is reported as failed.
                    if (!string.IsNullOrWhiteSpace(_siteId) && Guid.TryParse(_siteId, out Guid siteId))
                    {
                        var saveResult = await _siteActivationManager.SetClientEmail(siteId, _authKey, "SuiteManager", Email).ConfigureAwait(false);

                        if (!saveResult)
                        {
                            Errors = "Not able to save the data, please refer to the logs for more details";
                            return false;
                        }
                    }
                    else
                    {
                        _logger.Error("Invalid site id in database.");

                        Errors = "Not able to save the data, please refer to the logs for more details";
                        return false;
                    }
                }
            }
            return true;
        }

        private bool IsValidEmail(string emailId)
        {
            string emailPattern = "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,3})+)$";

            return System.Text.RegularExpressions.Regex.IsMatch(emailId, emailPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private async Task<bool> SendOTP(string emailId)
        {
            // Refuses to send once today's invalid-attempt count has hit the cap, so a locked-out
            // user cannot request new codes either.
            if (_emailVerificationOTPSettings.InvalidOTPAttemptDate == DateTime.Today.Date && _emailVerificationOTPSettings.InvalidOTPAttemptCount >= MAXIMUM_INVALID_OTP_ATTEMPTS_PER_DAY)
            {
                Errors = $"Maximum invalid OTP attempts ({MAXIMUM_INVALID_OTP_ATTEMPTS_PER_DAY}) per day already reached";
                Processing = false;
                return false;
            }

            bool result = await _managementApiClient.SendOTP(emailId);

            if (!result)
            {
                Errors = "Not able to send OTP currently, please refer to the logs for more details";
                return false;
            }

            SuccessMessage = "OTP sent successfully";
            Errors = string.Empty;

            // Counts down 30 seconds in 1-second steps, with DispatcherTimer_Tick updating the
            // resend label on each step.
            _time = TimeSpan.FromSeconds(30);
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            _dispatcherTimer.Tick += DispatcherTimer_Tick;
            _dispatcherTimer.Start();

            return true;
        }


        private async Task<bool> IsValidOTP(string emailId, string otp)
        {
            return await _managementApiClient.VerifyOTP(emailId, otp);
        }

        /// <summary>
        /// Each tick takes one second off and shows the rest, so the first tick shows "Resend OTP
        /// in 29s". After 30 ticks the label reads "0s", and the 31st tick stops the timer and
        /// re-enables resend.
        /// </summary>
        private void DispatcherTimer_Tick(object? sender, EventArgs e)
        {
            if (_time == TimeSpan.Zero)
            {
                if (_dispatcherTimer is not null)
                {
                    _dispatcherTimer.Stop();
                }

                OTPResendCountdown = "Resend OTP";
                OTPResendButton_isEnabled = true;

                return;
            }

            _time = _time.Add(TimeSpan.FromSeconds(-1));
            // The format "s's'" prints the seconds followed by a literal "s", so 7 seconds shows
            // as "7s".
            OTPResendCountdown = "Resend OTP in " + _time.ToString("s's'");
        }
    }
}
