/*
 * Lists the DSN entries from the database engine, lets the user add, edit or clear each entry's
 * connection string through a dialog, and writes the list back as configuration options.
 * Initialize loads DSNDetails. When the list is empty it moves straight on to another page;
 * otherwise it fills in each entry's display fields. The add and edit handlers open the
 * DSNDatabase dialog on the injected IDSNDatabaseViewModel and pass its result to
 * UpdateDSNDetails, which swaps in a rebuilt entry. Delete does the same with no result. NextPage
 * runs Save on a background task and goes to ApiParentNodeStatus only if Save finished.
 */
using MaterialDesignThemes.Wpf;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalraNo.Api.Nexus.Common.Environments;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class DSNConnectionStringViewModel : IDSNConnectionStringViewModel, IViewModelInitializer<string>
    {
        private readonly IDatabaseEngine _databaseEngine;
        private readonly INavigationProvider _navigation;
        private string _errors;
        private bool _processing;
        private string _message;
        private readonly ILogger _logger;
        private readonly INewEnvironment _newEnvironment;
        private readonly IDSNDatabaseViewModel _dsnDatabaseViewModel;
        private readonly IList<IEnvironment> _environments;
        private readonly IPropertyTrimmer _propertyTrimmer;
        private ObservableCollection<DSNDetail> _DSNDetails;
        private readonly ISecureStringEncryptionProvider _secureStringEncryptionProvider;
        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility _capsLockVisibility = Visibility.Hidden; //The property can be "Visible" or "Hidden"

        // Fields
        private string connectionStringFormat = "Server={0};Database={1};User ID={2};Password={3};";
        /// <summary>
        /// Both formats keep Server, Database, User ID and Password in that order. EditButton_Click
        /// and PopulateAllProperties split on ';' and read the parts by index and fixed prefix
        /// length, so the order here must not change. The masked format takes only three arguments,
        /// so no password text reaches the display string.
        /// </summary>
        private string passwordMaskedConnectionStringFormat = "Server={0};Database={1};User ID={2};Password=********;";

        /// <summary>
        /// Only stores the injected services. DSNDetails stays null until Initialize runs.
        /// </summary>
        public DSNConnectionStringViewModel(IDatabaseEngine databaseEngine, INavigationProvider navigationProvider, INewEnvironment newEnvironment, IList<IEnvironment> environments, IPropertyTrimmer propertyTrimmer, IDSNDatabaseViewModel dsnDatabaseviewModel, ISecureStringEncryptionProvider encryptionProvider, ILogger logger)
        {
            _databaseEngine = databaseEngine;
            _newEnvironment = newEnvironment;
            _environments = environments;
            _propertyTrimmer = propertyTrimmer;
            _navigation = navigationProvider;
            _logger = logger;
            _dsnDatabaseViewModel = dsnDatabaseviewModel;
            _secureStringEncryptionProvider = encryptionProvider;
        }

        /// <summary>
        /// Each bindable property below raises PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public string Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Errors"));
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

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }
        }

        public Visibility CapsLockVisibility
        {
            get => _capsLockVisibility;
            set
            {
                _capsLockVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CapsLockVisibility"));
            }
        }

        public ObservableCollection<DSNDetail> DSNDetails
        {
            get => _DSNDetails;
            set
            {
                _DSNDetails = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DSNDetails"));
            }
        }

        /// <summary>
        /// This method is async void, so callers cannot await it, and an exception after an await
        /// is seen only by the catch here. Errors is cleared first so that a message from an
        /// earlier visit does not linger.
        /// </summary>
        public async void Initialize(params string[] data)
        {
            Errors = string.Empty;
            try
            {
                Processing = true;
                DSNDetails = new ObservableCollection<DSNDetail>(_databaseEngine.GetDSNDetails());

                if (DSNDetails.Count == 0)
                {
                    // With no DSNs to configure, the page is passed over. If data[0] is
                    // "IApiParentNodeStatusViewModel", navigation continues to
                    // ApiParentNodeStatus. Any other or missing argument goes back through
                    // Licensing and then loads ServiceAccountConfiguration.
                    if (data != null && data.Length != 0 && data[0].Equals("IApiParentNodeStatusViewModel"))
                    {
                        DSNDetails = null;

                        await Task.Run(() =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _navigation.Load<ApiParentNodeStatus>();
                            });
                        });
                    }
                    else
                    {
                        // Each navigation runs on a pool thread that marshals back to the UI
                        // thread. Awaiting them in turn makes Back finish before
                        // ServiceAccountConfiguration is loaded.
                        await Task.Run(() =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _navigation.Back<Licensing, string>("IApiParentNodeStatusViewModel", "skip");
                            });
                        });

                        await Task.Run(() =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _navigation.Load<ServiceAccountConfiguration>();
                            });
                        });
                    }
                }
                else
                {
                    // Assigning through the indexer raises a replace notification for each item,
                    // so the bound list redraws with the computed visibility and masked text.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        for (int i = 0; i < DSNDetails.Count; i++)
                        {
                            DSNDetails[i] = PopulateAllProperties(DSNDetails[i]);
                        }
                    });
                }


                Processing = false;
            }
            catch (Exception e)
            {
                Errors = e.Message;
                _logger.Error(e);
                Processing = false;
            }
        }

        /// <summary>
        /// Save runs on a pool thread. hasSucceeded is set inside the lambda and read in finally,
        /// so it stays false when Save throws, and navigation is then skipped.
        /// </summary>
        public async Task NextPage()
        {
            Processing = true;
            bool hasSucceeded = false;

            try
            {

                await Task.Run(() => { hasSucceeded = Save(); });

            }
            catch (Exception e)
            {

                Errors = e.Message;
                _logger.Error(e);
            }
            finally
            {
                Processing = false;
                if (hasSucceeded)
                {
                    Processing = true;
                    Errors = string.Empty;
                    _navigation.Load<ApiParentNodeStatus>();
                    Processing = false;
                }
            }
        }


        public void Back()
        {
            Processing = true;
            _navigation.Load<ClientNotification>();
            Processing = false;
        }

        /// <summary>
        /// Drops the loaded entries without saving and moves on to ApiParentNodeStatus.
        /// </summary>
        public void SkipPage()
        {
            DSNDetails = null;
            _navigation.Load<ApiParentNodeStatus>();
        }

        /// <summary>
        /// Rebuilds an ApiDatabase from the stored connection string and shows it in the dialog
        /// hosted under the identifier "DatabaseConnectionString". A null dialog result leaves the
        /// entry unchanged.
        /// </summary>
        public async Task EditButton_Click(string dsn, string initialConnectionString)
        {
            Processing = true;
            try
            {
                var db = new Settings.ApiDatabase();

                _dsnDatabaseViewModel.DSN = dsn;

                // The parts are read by index, skipping the prefix lengths of
                // connectionStringFormat. For "Server=S1;Database=D1;User ID=U1;Password=#X;" the
                // code skips 7 characters of "Server=S1", 9 of "Database=D1", 8 of "User ID=U1"
                // and 10 of "Password=#X", which also drops the "#". That leaves S1, D1, U1 and
                // the encrypted text X, which GetSecureString turns into the SecureString the
                // dialog expects.
                var serverData = initialConnectionString.Split(';');

                db.ServerName = serverData[0].Substring(7);
                db.UserName = serverData[2].Substring(8);
                db.Password = _secureStringEncryptionProvider.GetSecureString(serverData[3].Substring(10), false);
                db.Database = serverData[1].Substring(9);


                _dsnDatabaseViewModel.DbInfo = db;

                var dialogResult = await DialogHost.Show(new DSNDatabase(_dsnDatabaseViewModel), "DatabaseConnectionString");

                if (dialogResult != null)
                {
                    UpdateDSNDetails(dsn, dialogResult);
                }
            }
            catch (Exception e)
            {
                Errors = e.Message;
                _logger.Error(e);
            }

            Processing = false;
        }

        /// <summary>
        /// Uses the same dialog flow as EditButton_Click, but starts from an empty ApiDatabase.
        /// </summary>
        public async Task AddButton_Click(string dsn)
        {
            Processing = true;
            try
            {
                var db = new Settings.ApiDatabase();

                _dsnDatabaseViewModel.DSN = dsn;

                _dsnDatabaseViewModel.DbInfo = db;

                var dialogResult = await DialogHost.Show(new DSNDatabase(_dsnDatabaseViewModel), "DatabaseConnectionString");

                if (dialogResult != null)
                {
                    UpdateDSNDetails(dsn, dialogResult);
                }
            }
            catch (Exception e)
            {
                Errors = e.Message;
                _logger.Error(e);
            }

            Processing = false;
        }

        /// <summary>
        /// Passing null makes UpdateDSNDetails store an empty connection string. The configuration
        /// option itself is removed only when Save runs.
        /// </summary>
        public void DeleteButton_Click(string dsn)
        {
            Processing = true;
            try
            {
                this.UpdateDSNDetails(dsn, null);
            }
            catch (Exception e)
            {
                Errors = e.Message;
                _logger.Error(e);
            }
            Processing = false;
        }

        /// <summary>
        /// Called from NextPage on a pool thread. An entry with a blank connection string removes
        /// the API/Nexus option keyed "DSN:" plus its DSN name; any other entry adds or overwrites
        /// that option. An engine exception escapes to NextPage, so true is returned only after
        /// every entry has been written.
        /// </summary>
        private bool Save()
        {
            Message = "Loading";

            foreach (var dsnDetail in DSNDetails)
            {
                if (string.IsNullOrWhiteSpace(dsnDetail.ConnectionString))
                {
                    _databaseEngine.RemoveDatabaseConfigurationOption("API", "Nexus", "DSN:" + dsnDetail.DSN);
                }
                else
                {
                    _databaseEngine.AddOrUpdateDatabaseConfigurationOption("API", "Nexus", "DSN:" + dsnDetail.DSN, dsnDetail.ConnectionString);
                }

            }

            return true;
        }

        /// <summary>
        /// Sets the display state on the given entry in place and returns the same object. A blank
        /// string shows the Add button and hides Edit. Otherwise, server, database and user are
        /// parsed with the same offsets as EditButton_Click and put into the masked format, and the
        /// Add button is hidden.
        /// </summary>
        private DSNDetail PopulateAllProperties(DSNDetail dsnDetail)
        {
            if (string.IsNullOrWhiteSpace(dsnDetail.ConnectionString))
            {
                dsnDetail.AddButtonVisibility = Visibility.Visible;
                dsnDetail.EditButtonVisibility = Visibility.Hidden;
            }
            else
            {
                var serverData = dsnDetail.ConnectionString.Split(';');
                var serverName = serverData[0].Substring(7);
                var userName = serverData[2].Substring(8);
                var databaseName = serverData[1].Substring(9);

                dsnDetail.PasswordMaskedConnectionString = string.Format(passwordMaskedConnectionStringFormat, serverName, databaseName, userName);

                dsnDetail.AddButtonVisibility = Visibility.Hidden;
            }

            return dsnDetail;
        }

        /// <summary>
        /// Builds the new connection string from the dialog result, or an empty string when result
        /// is null. It then replaces the first entry whose DSN matches with a freshly populated
        /// DSNDetail. A DSN not in the list changes nothing. A result that is not an ApiDatabase
        /// makes the cast throw, and the calling handler catches it.
        /// </summary>
        private void UpdateDSNDetails(string dsn, object result)
        {
            var newConnectionString = string.Empty;
            if (result != null)
            {
                Settings.ApiDatabase dbInfo = (Settings.ApiDatabase)result;

                //Save the password encrypted, marked with a leading "#"
                newConnectionString = string.Format(connectionStringFormat, dbInfo.ServerName, dbInfo.Database, dbInfo.UserName, "#" + _secureStringEncryptionProvider.GetEncryptedData(dbInfo.Password));
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < DSNDetails.Count; i++)
                {
                    if (DSNDetails[i].DSN == dsn)
                    {
                        DSNDetail dsnDetail = new DSNDetail();
                        dsnDetail.DSN = dsn;
                        dsnDetail.ConnectionString = newConnectionString;
                        dsnDetail = PopulateAllProperties(dsnDetail);

                        DSNDetails[i] = dsnDetail;
                        break;
                    }
                }
            });
        }
    }
}
