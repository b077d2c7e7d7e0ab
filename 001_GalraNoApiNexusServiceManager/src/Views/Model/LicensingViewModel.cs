/*
 * Holds the state for the licence page. Initialize reads the stored key for the API product,
 * checks it and, if it is valid, lists its licensed users. Validate checks the typed key on a
 * background thread, saves it and reloads the user list. Processing and BackButtonEnabled bracket
 * both operations, and Enabled gates Next. ValidateLicense treats a key as valid when decryption
 * does not throw, and NextPage picks its target from the new-environment flag.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalraNo.Api.Nexus.Engines.Contracts;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Shows the API licence key stored in the EHR database with its licensed users. A key the user
    /// enters is validated by decrypting it, and saved when valid. Next is enabled only for a
    /// valid key, and leads to pre-installation for a new environment or to the operation menu
    /// for an installed one.
    /// </summary>
    public class LicensingViewModel : ILicensingViewModel, IViewModelInitializer<string>
    {
        /// <summary>
        /// Product and limit identifiers passed to every database engine call on this page.
        /// </summary>
        private const string ProductId = "API";
        private const string LimitId = "APIUSER";
        private readonly IDatabaseEngine _databaseEngine;
        private readonly ILicenseEngine _licenseEngine;
        private readonly INavigationProvider _navigation;
        private readonly INewEnvironment _newEnvironment;
        private readonly ILogger _logger;
        /// <summary>
        /// Starts as an empty collection so the binding has a list before Initialize runs.
        /// </summary>
        private ObservableCollection<LicenseDetail> _licenseDetails = new ObservableCollection<LicenseDetail>();
        private string _licenseKey;
        private bool _processing;
        private bool _enabled;
        /// <summary>
        /// Starts as true so Back works before any load has run.
        /// </summary>
        private bool _backButtonEnabled = true;
        private string _errors;
        private string _successMessage;
        private string _message;

        public LicensingViewModel(IDatabaseEngine databaseEngine, ILicenseEngine licenseEngine,
            INavigationProvider navigationProvider, INewEnvironment newEnvironment, ILogger logger)
        {
            _databaseEngine = databaseEngine;
            _licenseEngine = licenseEngine;
            _navigation = navigationProvider;
            _newEnvironment = newEnvironment;
            _logger = logger;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<LicenseDetail> LicenseDetails
        {
            get => _licenseDetails;
            private set
            {
                _licenseDetails = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenseDetails)));
            }
        }

        public string LicenseKey
        {
            get => _licenseKey;
            set
            {
                _licenseKey = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenseKey)));
            }
        }

        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Processing)));
            }
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
            }
        }

        public bool BackButtonEnabled
        {
            get => _backButtonEnabled;
            set
            {
                _backButtonEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackButtonEnabled)));
            }
        }

        public string Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Errors)));
            }
        }

        public string SuccessMessage
        {
            get => _successMessage;
            set
            {
                _successMessage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SuccessMessage)));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        /// <summary>
        /// Loads the stored key and its licensed users. Called with "skip" (Back from a later page
        /// that only rewrites the history), the page keeps what it shows.
        /// </summary>
        public void Initialize(params string[] data)
        {
            // A null data array is handled, and Contains is the LINQ array check. Example:
            // Initialize("skip") returns at once, and the key, details and messages stay as they
            // were.
            if (data != null && data.Contains("skip"))
            {
                return;
            }

            // Clears both messages before loading so results from an earlier visit are not shown.
            Processing = true;
            BackButtonEnabled = false;
            Message = "Loading license";
            Errors = string.Empty;
            SuccessMessage = string.Empty;
            try
            {
                var licenseKey = _databaseEngine.GetLicenseKey(ProductId);
                var valid = ValidateLicense(licenseKey);
                // An invalid or missing key gets an empty user list, and the user limits are not
                // queried.
                var licenseDetails = valid
                    ? _databaseEngine.GetLicenseDetails(ProductId, LimitId)
                    : new System.Collections.Generic.List<LicenseDetail>();

                // The key reaches the text box on the UI thread before Enabled, because the page
                // disables Next whenever the box's text changes.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LicenseKey = licenseKey;
                    LicenseDetails = new ObservableCollection<LicenseDetail>(licenseDetails);
                    Enabled = valid;
                });
            }
            catch (Exception e)
            {
                // If reading fails, the key, the user list and Enabled keep their previous values.
                Errors = e.Message;
                _logger.Error(e);
            }
            finally
            {
                Processing = false;
                BackButtonEnabled = true;
            }
        }

        /// <summary>
        /// Validates the entered key and saves it when valid. Returns the message shown to the
        /// user.
        /// </summary>
        public async Task<string> Validate()
        {
            Processing = true;
            BackButtonEnabled = false;
            // Next is turned off first and turned on again only on the valid path, so every
            // failure leaves it disabled.
            Enabled = false;
            Message = "Validating license";
            Errors = string.Empty;
            SuccessMessage = string.Empty;
            // The trimmed key is validated and saved, but the LicenseKey property keeps the
            // untrimmed text.
            var licenseKey = LicenseKey?.Trim();
            string result;
            try
            {
                // ValidateLicense catches its own exceptions. The catch below therefore only
                // covers saving and reading the details.
                if (await Task.Run(() => ValidateLicense(licenseKey)))
                {
                    var licenseDetails = await Task.Run(() =>
                    {
                        // Saving and re-reading happen in one background task, so the list shown
                        // reflects the key just saved.
                        _databaseEngine.SaveLicenseKey(ProductId, licenseKey);
                        return _databaseEngine.GetLicenseDetails(ProductId, LimitId);
                    });

                    LicenseDetails = new ObservableCollection<LicenseDetail>(licenseDetails);
                    // The same text goes to the bound message and to the return value.
                    result = SuccessMessage = "The license key is valid.";
                    Enabled = true;
                }
                else
                {
                    result = Errors = "The license key is invalid. Please enter a valid license key.";
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // A failed save or read leaves Enabled false and returns the exception message.
                result = Errors = e.Message;
            }
            finally
            {
                Processing = false;
                BackButtonEnabled = true;
            }

            return result;
        }

        /// <summary>
        /// A key is valid when the licence engine can decrypt it; any failure refuses it.
        /// </summary>
        public bool ValidateLicense(string licenseKey)
        {
            // Null, empty or whitespace keys are refused without calling the licence engine.
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                return false;
            }

            try
            {
                // The decrypted result is discarded; only whether Decrypt throws decides validity.
                _licenseEngine.Decrypt(licenseKey);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        public void NextPage()
        {
            // The target page depends on the shared new-environment flag at the moment Next is
            // pressed.
            if (_newEnvironment.AddNewEnvironment)
            {
                _navigation.Load<PreInstallationOperation>();
            }
            else
            {
                _navigation.Load<Operation>();
            }
        }

        public void Back()
        {
            // Back names ApiDatabase as its target rather than simply going to the previous page.
            _navigation.Back<ApiDatabase>();
        }
    }
}
