/*
 * Checks the site's service account against the cloud admin service and shows the outcome as
 * coloured text with an icon. Initialize puts the page into a not-run state. Validate wraps
 * ValidateTask with the Processing flag. ValidateTask builds the validate URL from the current
 * environment and the site id and sends it through the cloud request manager. It then shows either
 * success or an error built from the response body or the exception messages. BrowseLogs opens the
 * install's Logs folder, and Back returns to the Operation page.
 */
using Newtonsoft.Json;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Providers;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Model;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Common.Utils;
using GalraNo.Api.Nexus.ServiceManager.Manager;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class EnterpriseServiceAccountValidatorViewModel : IEnterpriseServiceAccountValidatorViewModel, IViewModelInitializer<string>
    {
        private readonly IDatabaseEngine _databaseEngine;
        private readonly IInstallInfoProvider _installHelper;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IProcessProvider _processProvider;

        private string _progressStatus;
        private readonly ILogger _logger;
        private string _result;
        private Brush _resultColor;
        private string _errorStatus;
        private string _iconResult;
        private bool _processing;
        private readonly INavigationProvider _navigationProvider;
        private readonly ICloudRequestManager _cloudRequestManager;
        private readonly ICurrentEnvironment _currentEnvironment;

        public EnterpriseServiceAccountValidatorViewModel(IProcessProvider processProvider,
            IFileSystemProvider fileSystemProvider, IInstallInfoProvider installHelper,
            IDatabaseEngine databaseEngine, ILogger logger, ICloudRequestManager cloudRequestManager, 
            INavigationProvider navigationProvider, ICurrentEnvironment currentEnvironment)
        {
            _databaseEngine = databaseEngine;
            _logger = logger;
            _installHelper = installHelper;
            _fileSystemProvider = fileSystemProvider;
            _processProvider = processProvider;
            _cloudRequestManager = cloudRequestManager;
            _navigationProvider = navigationProvider;
            _currentEnvironment = currentEnvironment;
        }

        public string ErrorStatus
        {
            get => _errorStatus;
            set
            {
                _errorStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ErrorStatus"));
            }
        }

        public string ProgressStatus
        {
            get => _progressStatus;
            set
            {
                _progressStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressStatus"));
            }
        }

        public string IconResult
        {
            get => _iconResult;
            set
            {
                _iconResult = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconResult"));
            }
        }

        public Brush ResultColor
        {
            get => _resultColor;
            set
            {
                _resultColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ResultColor"));
            }
        }

        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Result"));
            }
        }

        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Processing"));
            }
        }


        /// <summary>
        /// ValidateTask handles its own failures, except the site id lookup, which runs before its
        /// try. That exception reaches the catch here, which shows the whole exception text rather
        /// than only its message.
        /// </summary>
        public async Task Validate()
        {
            Processing = true;

            try
            {
                await ValidateTask();
            }
            catch (Exception e)
            {
                ErrorStatus = $"Please check log for more information: {e}";
            }
            finally
            {
                Processing = false;
            }
        }

        public async Task ValidateTask()
        {
            var siteId = _databaseEngine.GetSiteId();

            try
            {
                // The shared secret name and the site id are concatenated as a query string onto
                // the environment's AdminServiceUrl. The site id is also passed to the request
                // manager on the next line.
                var url = UrlUtility.Combine(_currentEnvironment.GetCurrentEnvironment().AdminServiceUrl, "/service-account/validate?sharedSecretName=GalraNo_API_Suite_Manager_Developer_Portal_Keys&siteId=" + siteId);
                var response = await _cloudRequestManager.GetCloudAuthorizationResponse(url, HttpMethod.Get, siteId).ConfigureAwait(false);

                // Any 2xx status counts as success.
                if (response.IsSuccessStatusCode)
                {
                    ResultColor = Brushes.DarkGreen;
                    Result = "Success";
                    IconResult = "check";
                    ErrorStatus = string.Empty;
                    _logger.Info($"Response is {response.StatusCode}");
                }
                else
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var errorMessage = string.Empty;
                    // An empty body deserializes to null and leaves errorMessage empty. Text that
                    // is not valid JSON throws into the general catch below.
                    var errorResult = JsonConvert.DeserializeObject<EnterpriseApiServiceAccountResult>(content);
                    if (errorResult != null) errorMessage = errorResult.ErrorMessage;
                    UpdateUiWithError($"Reason Phrase: {response.ReasonPhrase}.{Environment.NewLine}Error: {errorMessage}");
                }
            }
            catch (AggregateException ex)
            {
                // Each flattened inner exception is followed down its InnerException chain. An
                // exception A wrapping B wrapping C therefore logs and appends three lines: A, B
                // and C.
                var exceptionStringBuilder = new StringBuilder();
                foreach (var inner in ex.Flatten().InnerExceptions)
                {
                    var current = inner;
                    do
                    {
                        _logger.Error(current.Message);
                        exceptionStringBuilder.AppendLine(current.Message);
                        current = current.InnerException;
                    } while (current != null);
                }

                UpdateUiWithError(exceptionStringBuilder.ToString());
            }
            catch (Exception e)
            {
                _logger.Error(e);
                UpdateUiWithError(e.Message);
            }
        }

        /// <summary>
        /// Sets the red error state. The message is logged with a fixed prefix and shown after a
        /// fixed hint.
        /// </summary>
        private void UpdateUiWithError(string errorMessage)
        {
            _logger.Error("Error message from login-defaults call:" + errorMessage);
            ResultColor = Brushes.DarkRed;
            Result = "Error";
            IconResult = "close";
            ErrorStatus = "Please check log for more information." + Environment.NewLine + "Error Message: " + errorMessage;
        }


        /// <summary>
        /// Opens the Logs folder under the install path through the process provider. If that
        /// folder is missing, it only logs the path.
        /// </summary>
        public void BrowseLogs()
        {
            var logPath = _installHelper.GetFullPath("Logs");
            if (_fileSystemProvider.DirectoryExists(logPath))
            {
                _processProvider.StartProcess(logPath);
            }
            else
            {
                _logger.Error($"Installer log path ({logPath}) does not exist.");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Resets the result display to its not-run state; data is not read.
        /// </summary>
        public void Initialize(params string[] data)
        {
            ResultColor = Brushes.DarkOrange;
            Result = "Not Run Yet";
            IconResult = "alert";
            ErrorStatus = string.Empty;
        }

        public void Back()
        {
            _navigationProvider.Load<Operation>();
        }
    }
}
