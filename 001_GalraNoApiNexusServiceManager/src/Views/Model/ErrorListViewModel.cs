/*
 * Turns the exceptions and errors of an InstallerErrorDetails into display rows, filling blank
 * text with defaults, appending stack traces and logging each row at debug level. Initialize must
 * run before the page is shown: it records the details so Back can later return to the page type
 * they name. That page type is found by reflection on the navigation provider, with a plain Back
 * as the fallback. ViewLogsCommand opens the Logs folder in the shell when the folder exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using GalraNo.Api.Nexus.Common.Errors;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Model;
using ILogger = GalraNo.Api.Nexus.ServiceManager.Common.ILogger;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class ErrorListViewModel : IErrorListViewModel, INotifyPropertyChanged, IViewModelInitializer<InstallerErrorDetails>
    {
        private readonly ILogger _logger;
        private ICommand _viewLogsCommand;
        /// <summary>
        /// Rows are appended to this list. It is replaced only by Initialize's placeholder or by
        /// Back.
        /// </summary>
        private List<InstallerError> _errorList = new List<InstallerError>();
        private readonly INavigationProvider _navigationProvider;
        private InstallerErrorDetails _installerErrorDetails;
        private readonly IInstallInfoProvider _installHelper;

        public ErrorListViewModel(ILogger logger, INavigationProvider navigationProvider, IInstallInfoProvider installHelper)
        {
            _logger = logger;
            _navigationProvider = navigationProvider;
            _installHelper = installHelper;
        }

        /// <summary>
        /// List of errors/messages to display
        /// </summary>
        public List<InstallerError> ErrorList
        {
            get => _errorList;
            private set
            {
                _errorList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ErrorList)));
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards; it can always execute.
        /// </summary>
        public ICommand ViewLogsCommand => _viewLogsCommand ??= new DelegateCommand(a => BrowseLogs(), p => true);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes the ViewModel data
        /// </summary>
        /// <param name="installerErrorDetails">
        /// InstallerErrorDetails(s) to display. 
        /// If more that one is passed in, only the first one is used.
        /// </param>
        public void Initialize(InstallerErrorDetails[] installerErrorDetails)
        {
            // Only the first details object is used. Its exceptions are added before its errors,
            // so they appear first in the list. A null array or a null first element adds no rows.
            if (installerErrorDetails?.Length > 0)
            {
                _installerErrorDetails = installerErrorDetails[0];
                Initialize(installerErrorDetails[0]?.Exceptions);
                Initialize(installerErrorDetails[0]?.Errors);
            }
            else
            {
                _installerErrorDetails = null;
            }

            // Suppose to always display at least 1 message on this screen
            if (_errorList == null || _errorList.Count <= 0)
            {
                _errorList = new List<InstallerError>()
                {
                    new InstallerError() { Message = "No error information to display." }
                };
            }

            // Assigning through the property raises PropertyChanged even when the list reference
            // has not changed.
            ErrorList = _errorList;
        }
        public void Back()
        {
            MethodInfo backMethod = null;

            // Only a BackPageType that implements IPage is used. The provider's public generic
            // Back<T>() is found on its runtime type by name and zero parameters, then closed over
            // that page type.
            if (_installerErrorDetails?.BackPageType?.GetInterfaces().Contains(typeof(IPage)) == true)
            {
                var methods = _navigationProvider.GetType().GetMethods();
                backMethod
                    = methods.FirstOrDefault(m => m.IsGenericMethod && m.Name == "Back"
                                                  && m.GetParameters().Length == 0)
                    ?.MakeGenericMethod(_installerErrorDetails.BackPageType);
            }

            if (backMethod != null)
            {
                // The reflected call runs on the UI dispatcher. When no matching method is found,
                // the non-generic Back is used instead.
                Application.Current.Dispatcher.Invoke(() => backMethod.Invoke(_navigationProvider, null));
            }
            else
            {
                _navigationProvider.Back();
            }
            // Leaves an empty list, so the next Initialize adds to an empty list instead of adding
            // to these rows.
            ErrorList = null;
            ErrorList = new List<InstallerError>();
        }

        #region Helper Methods

        /// <summary>
        /// Gets ready to display information about the InstallerError
        /// </summary>
        /// <param name="errors">List(of) InstallerError(s) to display</param>
        private void Initialize(List<InstallerError> errors)
        {
            if (errors == null || errors.Count <= 0)
            {
                return;
            }

            foreach (var installerError in errors)
            {
                // Ensures there is at least *something* to display
                if (string.IsNullOrWhiteSpace(installerError.Message))
                {
                    installerError.Message = "Error does not contain a message";
                }

                // Ensures details are never just blank
                if (string.IsNullOrWhiteSpace(installerError.Details))
                {
                    installerError.Details = "Error does not contain details.";
                }

                // The stack trace is appended directly after the details text with no separator. A
                // missing exception or stack trace appends nothing.
                installerError.Details += installerError.Exception?.StackTrace;

                LogInstallerError(installerError);
                _errorList.Add(installerError);
            }
        }

        /// <summary>
        /// Gets ready to display information about the Exception as if it were an InstallerError
        /// </summary>
        /// <param name="exceptions">List(of) exception(s) to displaying</param>
        private void Initialize(List<Exception> exceptions)
        {
            if (exceptions == null || exceptions.Count <= 0)
            {
                return;
            }

            foreach (var exception in exceptions)
            {
                // The exception's own message becomes the row message and its inner exception's
                // message becomes the details. With no inner exception, the details read "Error
                // does not contain details".
                var installerError = new InstallerError()
                {
                    Message = string.IsNullOrWhiteSpace(exception.Message)
                            ? "Error does not contain a message"
                            : exception.Message,
                    Details = string.IsNullOrWhiteSpace(exception.InnerException?.Message)
                            ? "Error does not contain details"
                            : exception.InnerException.Message,
                    Exception = exception
                };

                _errorList.Add(installerError);

                LogInstallerError(installerError);
            }
        }

        /// <summary>
        /// Logs any informaton about the error
        /// </summary>
        /// <param name="installerError">InstallerError information to log</param>
        private void LogInstallerError(InstallerError installerError)
        {
            _logger.Debug($"Error ID: {installerError.ErrorId}");
            _logger.Debug(installerError.Message);
            _logger.Debug(installerError.Details);

            // For any row that holds an exception, the stack trace is also logged on its own, or a
            // note is logged when it is blank.
            if (installerError.Exception != null)
            {
                _logger.Debug(string.IsNullOrWhiteSpace(installerError.Exception.StackTrace)
                        ? "No stack trace found in exception"
                        : installerError.Exception.StackTrace);
            }
        }

        private void BrowseLogs()
        {
            // UseShellExecute lets the shell open the Logs folder in its default viewer; a missing
            // folder is only logged.
            var path = _installHelper.GetFullPath("Logs");

            if (Directory.Exists(path))
            {
                Process.Start(new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = path
                });
            }
            else
            {
                _logger.Debug("Installer log path (" + path + ") does not exist.");
            }

        }
        #endregion Helper Methods
    }
}
