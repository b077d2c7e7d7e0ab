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

        public ApiDatabase(IApiDatabaseViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            var nextButton = new PageButton(_model.NextPage, "Next", ButtonAlignment.Right);

            var backButton = new PageButton(_model.Back, "Back");

            Buttons = new List<PageButton>
            {
                nextButton,
                backButton
            };

            // Both buttons are disabled while the model is processing, so the page can't be left
            // mid-operation.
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
            // Updated only on key presses in the password box, so the hint tracks Caps Lock only
            // while the user types there.
            _model.CapsLockVisibility = Keyboard.IsKeyToggled(Key.CapsLock) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Because this is an async void event handler, an exception from DisplayEnvironmentType
        /// surfaces on the dispatcher and reaches the app's unhandled-exception handler.
        /// </summary>
        private async void Database_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            await _model.DisplayEnvironmentType();
        }
    }
}
