/*
 * Page code-behind for an operations menu. Its click handlers forward to the view model, which
 * either runs ManageApiServices or loads the ConfigurePatientApiAccess or
 * EnterpriseServiceAccountValidator view. The page's only button is Back, which navigates back to
 * ApiDatabase.
 */
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using System.Collections.Generic;
using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for Operation.xaml
    /// </summary>
    public partial class Operation : IPage
    {
        private readonly IOperationViewModel _model;
        public Operation(INavigationProvider navigation, IOperationViewModel model)
        {
            {
                InitializeComponent();

                _model = model;
                DataContext = model;

                var backButton = new PageButton(navigation.Back<ApiDatabase>, "Back");
                Buttons = new()
                {
                    backButton
                };

                // Back is enabled only when Processing is false, and other property changes are
                // ignored.
                model.PropertyChanged += (x, y) =>
                {
                    if (y.PropertyName == "Processing")
                        backButton.Enabled = !((IOperationViewModel)x).Processing;
                };
            }
        }

        public List<PageButton> Buttons { get; }

        /// <summary>
        /// These handlers are async void because they are event handlers, so an exception from the
        /// awaited model call is raised on the UI dispatcher, not returned to a caller.
        /// </summary>
        private async void ManageApiServices(object sender, RoutedEventArgs e) => await _model.ManageApiServices();
        private async void ConfigurePatientApiAccess(object sender, RoutedEventArgs e) => await _model.LoadView<ConfigurePatientApiAccess>();
        private async void ValidateEnterpriseServiceAccount(object sender, RoutedEventArgs e) => await _model.LoadView<EnterpriseServiceAccountValidator>();
    }
}
