/*
 * Code-behind for the service account page. It builds Back, Next and Skip buttons from the view
 * model's commands and disables all three while the view model reports Processing. It also passes
 * combo box, key and password box events on to the view model. The view model is kept in _model so
 * that these event handlers can reach it after construction.
 */
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfKeyboard = System.Windows.Input.Keyboard;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    public partial class ServiceAccountConfiguration : UserControl, IPage
    {
        private readonly IServiceAccountConfigurationViewModel _model;

        public ServiceAccountConfiguration(IServiceAccountConfigurationViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            var nextButton = new PageButton(model.NextPage, "Next", ButtonAlignment.Right);
            var backButton = new PageButton(model.Back, "Back");
            var skipButton = new PageButton(model.SkipPage, "Skip", ButtonAlignment.Right);

            Buttons = new List<PageButton>
            {
                backButton,
                nextButton,
                skipButton,
            };

            // Skip's visibility is read from SkipButtonVisibility only in this handler, at the
            // same moment the buttons' enabled state is refreshed on each Processing change.
            model.PropertyChanged += new PropertyChangedEventHandler(delegate (Object vm, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IServiceAccountConfigurationViewModel.Processing))
                {
                    var viewmodel = (IServiceAccountConfigurationViewModel)vm;
                    nextButton.Enabled = !viewmodel.Processing;
                    backButton.Enabled = !viewmodel.Processing;
                    skipButton.Enabled = !viewmodel.Processing;
                    skipButton.Visibility = viewmodel.SkipButtonVisibility;
                }
            });
        }

        public List<PageButton> Buttons { get; }

        private void ServiceAccount_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // The fields are disabled when the selected value, lower-cased and with its spaces
            // removed, contains "localsystem". For example, "Local System" becomes "localsystem"
            // and disables them, while any other account enables them. SelectedValue must not be
            // null here, or ToString throws.
            _model.FieldsEnabled = !comboBox.SelectedValue.ToString()!.ToLower().Replace(" ", "").Contains("localsystem");
            // When an account that needs credentials is chosen while the domain box holds "." and
            // the user name is empty, the "." is cleared so the domain box starts empty.
            if (DomainName.Text == "." && UserName.Text == "" && _model.FieldsEnabled)
            {
                DomainName.Text = "";
            }
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // This runs again on each key down in the box: Visible while Caps Lock is toggled on,
            // and otherwise Hidden, which still keeps the element's space in the layout.
            _model.CapsLockVisibility = WpfKeyboard.IsKeyToggled(Key.CapsLock) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Fills the box with the stored password each time the page is shown.
        /// </summary>
        private void PasswordBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The PasswordBox itself is the command parameter, and the null-conditional call skips
            // loading when no command is set.
            _model.LoadPasswordCommand?.Execute(sender);
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each change hands the PasswordBox to the command, because PasswordBox.Password is
            // not a bindable dependency property in WPF.
            _model.SecurePasswordCommand?.Execute(sender);
        }
    }

}
