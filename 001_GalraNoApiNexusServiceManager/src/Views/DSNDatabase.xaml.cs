using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Dialog content for the storage database of one DSN, shown through DialogHost.Show. Save
    /// closes the dialog with the model's DbInfo as its result; Cancel closes it with none.
    /// </summary>
    public partial class DSNDatabase
    {
        private readonly IDSNDatabaseViewModel _model;
        private bool _passwordChanged;

        public DSNDatabase(IDSNDatabaseViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
            // Lists the databases for the DbInfo the caller set before creating the dialog.
            model.Initialize();
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            _model.CapsLockVisibility = Keyboard.IsKeyToggled(Key.CapsLock) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Fills the box with the given password each time it is shown.
        /// </summary>
        private void PasswordBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            _model.LoadPasswordCommand?.Execute(sender);
            _passwordChanged = false;
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            _passwordChanged = true;
        }

        /// <summary>
        /// A changed password goes to the model, which lists the databases again, when the box is
        /// left; leaving it unchanged keeps the list and the chosen database.
        /// </summary>
        private void PasswordBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!_passwordChanged)
            {
                return;
            }

            _passwordChanged = false;
            _model.SecurePasswordCommand?.Execute(sender);
        }

        private void Database_OnSelectionChanged(object sender, SelectionChangedEventArgs e) => _model.SelectedItemChangedCommand?.Execute(sender);

        private void SaveButton_Click(object sender, RoutedEventArgs e) => _model.SaveButton_Click();
    }
}
