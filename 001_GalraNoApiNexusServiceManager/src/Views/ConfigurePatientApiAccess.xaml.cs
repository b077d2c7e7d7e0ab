/*
 * Code-behind for the patient API access page. It binds the page to its view model and offers only
 * a Back page button, whose enabled state follows the model's BackEnabled property. Select all,
 * Validate and Update clicks are forwarded to the model.
 */
using System.Collections.Generic;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ConfigurePatientApiAccess.xaml. The practice list is built by the
    /// model as controls.
    /// </summary>
    public partial class ConfigurePatientApiAccess : IPage
    {
        private readonly IConfigurePatientApiAccessViewModel _model;

        public ConfigurePatientApiAccess(IConfigurePatientApiAccessViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            var backButton = new PageButton(model.Back, "Back");
            Buttons = new List<PageButton>
            {
                backButton
            };

            // Back is locked while an update or validation runs.
            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(IConfigurePatientApiAccessViewModel.BackEnabled))
                {
                    backButton.Enabled = ((IConfigurePatientApiAccessViewModel)x).BackEnabled;
                }
            };
        }

        public List<PageButton> Buttons { get; }

        /// <summary>
        /// Forwards the original sender and event args unchanged, so the model's handler sees the
        /// clicked control.
        /// </summary>
        private void SelectAll_OnClick(object sender, RoutedEventArgs e) => _model.ButtonBase_OnClick(sender, e);

        /// <summary>
        /// An async void handler, so the UI thread is not blocked while Validate runs. An exception
        /// escaping Validate is not caught here.
        /// </summary>
        private async void Validate(object sender, RoutedEventArgs e) => await _model.Validate();

        private async void Update(object sender, RoutedEventArgs e) => await _model.Update();
    }
}
