/*
 * Holds the state for the GCN page. Initialize reads the GCN and decides whether the user may type
 * one. NextPage checks that the text is numeric, writes a new GCN only when the field was
 * editable, and then moves on to the service account configuration page. Processing brackets both
 * operations so the view can lock its controls, and Errors carries the message of any failure.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Shows the database's GCN; when the database has none (int.MinValue) the user enters it and
    /// Next writes it to sys_info before going on to the service account.
    /// </summary>
    public class GcnViewModel : IGcnViewModel, IViewModelInitializer<string>
    {
        private readonly IDatabaseEngine _databaseEngine;
        private readonly INavigationProvider _navigation;
        private readonly ILogger _logger;
        private string _gcn;
        private bool _processing;
        private bool _isGcnEditable;
        private string _errors;

        public GcnViewModel(IDatabaseEngine databaseEngine, INavigationProvider navigationProvider, ILogger logger)
        {
            _databaseEngine = databaseEngine;
            _navigation = navigationProvider;
            _logger = logger;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Gcn
        {
            get => _gcn;
            set
            {
                _gcn = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Gcn)));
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

        /// <summary>
        /// Only a database without a GCN takes one.
        /// </summary>
        public bool IsGcnEditable
        {
            get => _isGcnEditable;
            set
            {
                _isGcnEditable = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsGcnEditable)));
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

        /// <summary>
        /// The data arguments are ignored. The read runs on the calling thread.
        /// </summary>
        public void Initialize(params string[] data)
        {
            Processing = true;
            Errors = string.Empty;
            try
            {
                var gcn = _databaseEngine.GetGcn();
                // Example: if GetGcn returns 4021, the field is read-only and shows "4021". If it
                // returns int.MinValue, the field is editable and starts empty.
                IsGcnEditable = gcn == int.MinValue;
                Gcn = IsGcnEditable ? string.Empty : gcn.ToString();
            }
            catch (Exception e)
            {
                // On failure, Gcn and IsGcnEditable keep whatever values they had before.
                Errors = e.Message;
                _logger.Error(e);
            }
            finally
            {
                Processing = false;
            }
        }

        public async Task NextPage()
        {
            Processing = true;
            var hasSucceeded = false;
            try
            {
                // The text is trimmed before parsing, so " 42 " is accepted as 42. Empty, null or
                // "abc" set the error and return. The finally block still clears Processing on
                // that return.
                if (!int.TryParse(Gcn?.Trim(), out var numericGcn))
                {
                    Errors = "Please enter a numeric GCN before proceeding.";
                    return;
                }

                if (IsGcnEditable)
                {
                    // The write runs on a thread-pool thread. Clearing IsGcnEditable afterwards
                    // stops a second Next from writing again.
                    await Task.Run(() => _databaseEngine.AddGcn(numericGcn));
                    IsGcnEditable = false;
                }

                hasSucceeded = true;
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

            // Navigation happens after the finally block, so Processing is already false. Errors
            // is cleared only on the success path.
            if (hasSucceeded)
            {
                Errors = string.Empty;
                // Load is called on a thread-pool thread, not on the calling thread.
                await Task.Run(() => _navigation.Load<ServiceAccountConfiguration>());
            }
        }

        public void Back()
        {
            _navigation.Back();
        }
    }
}
