/*
 * Code-behind for the enterprise service account check. It binds the page to its view model,
 * offers only a Back button that is disabled while Processing is true, and forwards Validate and
 * Browse logs to the model.
 */
using System.Collections.Generic;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for EnterpriseServiceAccountValidator.xaml
    /// </summary>
    public partial class EnterpriseServiceAccountValidator : IPage
    {
        private readonly IEnterpriseServiceAccountValidatorViewModel _model;

        public EnterpriseServiceAccountValidator(IEnterpriseServiceAccountValidatorViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            var backButton = new PageButton(model.Back, "Back");
            Buttons = new List<PageButton>
            {
                backButton
            };

            // Only a Processing change touches the button; other property notifications are
            // ignored.
            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(IEnterpriseServiceAccountValidatorViewModel.Processing))
                {
                    backButton.Enabled = !((IEnterpriseServiceAccountValidatorViewModel)x).Processing;
                }
            };
        }

        public List<PageButton> Buttons { get; }

        /// <summary>
        /// An async void handler; exceptions from Validate are not caught here.
        /// </summary>
        private async void Validate(object sender, RoutedEventArgs e) => await _model.Validate();

        private void BrowseLogs(object sender, RoutedEventArgs e) => _model.BrowseLogs();
    }
}
