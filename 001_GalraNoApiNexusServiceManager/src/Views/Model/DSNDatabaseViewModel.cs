/*
 * Backs the DSNDatabase dialog. It holds one ApiDatabase being edited, checks server, user and
 * password by asking the database engine for the database list, and hands the edited values back
 * when the dialog is saved. Initialize builds the password commands, records the starting server
 * and user, and loads the list once. SecurePasswordCommand reloads the list whenever the view
 * supplies a new password. DisplayDatabases reselects the saved database only while server and
 * user match the previous load. SaveButton_Click closes the dialog with DbInfo as its result.
 */
using Newtonsoft.Json;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Commands;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class DSNDatabaseViewModel : IDSNDatabaseViewModel
    {
        private readonly IDatabaseEngine _databaseEngine;
        private IApiDatabase _dbinfo;
        private readonly ILogger _logger;
        private string _errors;
        /// <summary>
        /// Working copy of the password, taken from DbInfo or from the PasswordBox. It is copied
        /// into DbInfo only on save.
        /// </summary>
        private SecureString _password;
        private bool _processing;
        private ObservableCollection<string> _databaseComboBox;
        private string _message;
        /// <summary>
        /// Server and user from the start or from the last successful load. They decide whether the
        /// saved database may be reselected.
        /// </summary>
        private string _previousServerName;
        private string _previousUserName;
        private readonly IPropertyTrimmer _propertyTrimmer;

        private Visibility _capsLockVisibility = Visibility.Hidden; //The property can be "Visible" or "Hidden"
        public DSNDatabaseViewModel(IDatabaseEngine databaseEngine, IPropertyTrimmer propertyTrimmer, ILogger logger)
        {
            _databaseEngine = databaseEngine;
            _propertyTrimmer = propertyTrimmer;

            DatabaseComboBox = new ObservableCollection<string>();
            _logger = logger;

        }

        public string Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Errors"));
            }
        }

        public string DSN { get; set; }

        public ICommand SecurePasswordCommand { get; set; }
        public ICommand LoadPasswordCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public Visibility CapsLockVisibility
        {
            get => _capsLockVisibility;
            set
            {
                _capsLockVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CapsLockVisibility"));
            }
        }

        /// <summary>
        /// Both reading and writing pass the object through the property trimmer.
        /// </summary>
        public IApiDatabase DbInfo
        {
            get => _propertyTrimmer.Trimmer(_dbinfo);
            set
            {
                _dbinfo = _propertyTrimmer.Trimmer(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DbInfo"));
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

        public ObservableCollection<string> DatabaseComboBox
        {
            get => _databaseComboBox;
            set
            {
                _databaseComboBox = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DatabaseComboBox"));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }
        }

        public DelegateCommand SelectedItemChangedCommand { get; set; }

        /// <summary>
        /// This method is async void, so failures after the first await reach only this catch. The
        /// commands are recreated on each call, so the view must read them after Initialize has
        /// run.
        /// </summary>
        public async void Initialize()
        {
            var errors = false;
            Errors = string.Empty;
            try
            {
                SelectedItemChangedCommand = new DelegateCommand((parameter) =>
                {
                    Errors = string.Empty;
                });

                // The view passes its PasswordBox. Its SecurePassword replaces _password, and the
                // database list is reloaded with it.
                SecurePasswordCommand = new DelegateCommand(async (parameter) => {
                    _password = ((PasswordBox)parameter).SecurePassword;
                    await DisplayDatabases();
                });

                // Puts the stored password into the PasswordBox, or empties the box when there is
                // none.
                LoadPasswordCommand = new DelegateCommand((parameter) => {
                    _password = DbInfo.Password;
                    if (_password?.Length > 0)
                    {
                        PasswordBoxHelper.SetSecurePassword((PasswordBox)parameter, _password);
                    }
                    else
                    {
                        ((PasswordBox)parameter).Clear();
                    }

                });

                // Starting values. DisplayDatabases compares against the server and user recorded
                // here.
                _password = DbInfo.Password;
                _previousServerName = DbInfo.ServerName;
                _previousUserName = DbInfo.UserName;

                await DisplayDatabases();
            }
            catch (Exception e)
            {
                Errors = e.Message;
                errors = true;
                _logger.Error(e);
            }
            finally
            {
                if (!errors)
                {
                    Errors = string.Empty;
                }
            }
        }

        /// <summary>
        /// The finally block resets Processing, so the early returns also end the busy state. A
        /// leftover message blocks saving until something clears Errors, as
        /// SelectedItemChangedCommand does. One such message is the one DisplayDatabases leaves
        /// when the saved database was not found. Closing with DbInfo makes it the value returned
        /// by the DialogHost.Show call that opened the dialog.
        /// </summary>
        public void SaveButton_Click()
        {
            Processing = true;

            try
            {
                if (!ConnectionInfoValid())
                {
                    Errors = "Please ensure server name, user name and password are filled out before proceeding.";
                    return;
                }

                if (string.IsNullOrWhiteSpace(DbInfo.Database) || DatabaseComboBox.Count == 0)
                {
                    Errors = "Please select a database before proceeding.";
                    return;
                }

                if (!string.IsNullOrWhiteSpace(Errors)) return;

                DbInfo.Password = _password;
                DialogHost.CloseDialogCommand.Execute(DbInfo, null);

               
            }
            catch (Exception e)
            {
                Errors = e.Message;
                _logger.Error(e);
            }
            finally
            {
                Processing = false;
            }
        }

        /// <summary>
        /// Returns early with an empty list and no error when server, user or password is missing.
        /// Otherwise the engine is queried on a pool thread and the list is refilled on the UI
        /// thread.
        /// </summary>
        private async Task DisplayDatabases()
        {
            bool errors = false;
            Processing = true;
            var foundDatabase = false;
            Message = "Validating Credentials";

            try
            {
                //Need to make a copy because Dispatcher will change it .
                var currentDatabase = DbInfo.Database;

                //Need to clear ddl to provide its readonly content 
                Application.Current.Dispatcher.Invoke(DatabaseComboBox.Clear);

                if (!ConnectionInfoValid()) return;

                await Task.Run(() =>
                {
                    //prevent user from changing password
                    _password.MakeReadOnly();
                    // After MakeReadOnly this SecureString cannot be changed. A new password
                    // arrives as a new SecureString through SecurePasswordCommand.
                    var dbNames = _databaseEngine.DisplayDatabases(DbInfo.ServerName, DbInfo.UserName, _password, DatabaseType.Storage);

                    Action<List<string>> action = dbNames =>
                    {
                        DatabaseComboBox.Clear();
                        foreach (var item in dbNames)
                        {
                            DatabaseComboBox.Add(item);
                            // Take items a, b and c with b saved and unchanged credentials. a sets
                            // the selection error, b selects itself and clears it, and c is
                            // skipped because foundDatabase is set. If nothing matches, the error
                            // from the first item stays.
                            if (string.Equals(item, currentDatabase, StringComparison.CurrentCultureIgnoreCase)
                                &&
                                string.Equals(_previousServerName, DbInfo.ServerName, StringComparison.CurrentCultureIgnoreCase)
                                &&
                                string.Equals(_previousUserName, DbInfo.UserName, StringComparison.CurrentCultureIgnoreCase))

                            {
                                // Last() is the item just added, so this selects the matching
                                // name.
                                DbInfo.Database = DatabaseComboBox.Last();
                                PropertyChanged(this, new PropertyChangedEventArgs("DbInfo"));
                                Errors = string.Empty;
                                errors = false;
                                foundDatabase = true;
                            }
                            else if (!foundDatabase)
                            {
                                Errors = "Please select a database before proceeding";
                                errors = true;
                            }
                        }
                    };

                    Application.Current.Dispatcher.Invoke(action, dbNames);
                });

                // The values are updated only after a successful query. Changing server or user
                // therefore drops the saved selection on this load, and the next load compares
                // against the new values.
                _previousServerName = DbInfo.ServerName;
                _previousUserName = DbInfo.UserName;

            }
            catch (Exception e)
            {
                // Any exception from the query shows one generic message; the detail is only
                // logged.
                Errors = "Invalid database connection details";
                errors = true;
                _logger.Error(e);
            }
            finally
            {
                // errors stays false unless the catch or the list loop set it, so an early return
                // also ends with Errors cleared.
                Processing = false;
                if (!errors)
                {
                    Errors = string.Empty;
                }
            }
        }

        /// <summary>
        /// A null _password makes the nullable comparison false, so a missing password fails the
        /// check.
        /// </summary>
        private bool ConnectionInfoValid()
        {
            return !string.IsNullOrWhiteSpace(DbInfo.ServerName) && !string.IsNullOrWhiteSpace(DbInfo.UserName)
                   && _password?.Length > 0;
        }
    }
}
