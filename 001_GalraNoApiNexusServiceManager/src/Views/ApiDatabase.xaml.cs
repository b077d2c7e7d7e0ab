/*
 * Code-behind for the API database page. It sets the view model as DataContext, gives the page
 * host Next and Back buttons through Buttons, and keeps both disabled while the model reports
 * Processing. Password box events update a caps-lock indicator and pass a changed password to the
 * model only when the box loses focus. A flag that is cleared after the remembered password loads
 * decides whether a change happened.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ApiDatabase.xaml
    /// </summary>
    public partial class ApiDatabase : IPage
    {
        private readonly IApiDatabaseViewModel _model;
        /// <summary>
        /// Set by any change to the password box and cleared after loading and after sending, so
        /// LostFocus sends only real edits.
        /// </summary>
        private bool _passwordChanged;

        public ApiDatabase(IApiDatabaseViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            // Next is aligned to the right; Back uses PageButton's default alignment.
            var nextButton = new PageButton(_model.NextPage, "Next", ButtonAlignment.Right);

            var backButton = new PageButton(_model.Back, "Back");

            Buttons = new List<PageButton>
            {
                nextButton,
                backButton
            };

            // Both buttons follow the model's Processing flag, so neither can be pressed while the
            // model is working.
            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(IApiDatabaseViewModel.Processing))
                {
                    nextButton.Enabled = !((IApiDatabaseViewModel)x).Processing;
                    backButton.Enabled = !((IApiDatabaseViewModel)x).Processing;
                }
            };
        }

        public List<PageButton> Buttons { get; }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checked on every key press so the indicator follows the caps-lock state while
            // typing.
            _model.CapsLockVisibility = Keyboard.IsKeyToggled(Key.CapsLock) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fills the box with the remembered password each time it is shown.
        /// </summary>
        private void PasswordBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            _model.LoadPasswordCommand?.Execute(sender);
            // Any PasswordChanged raised while the command fills the box has already set the flag;
            // clearing it afterwards keeps that fill from counting as an edit.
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

        private async void Database_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The selection command runs first, so DisplayEnvironmentType works from the newly
            // chosen database.
            _model.SelectedItemChangedCommand?.Execute(sender);
            await _model.DisplayEnvironmentType();
        }
    }
}
