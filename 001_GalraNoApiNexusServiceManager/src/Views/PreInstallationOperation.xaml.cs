/*
 * Page code-behind shown before installation. Both of its handlers call the view model's LoadPage,
 * passing false for managing API services and true for configuring patient API access. Its single
 * Back button navigates back to ApiDatabase.
 */
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using System.Collections.Generic;
using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for PreInstallationOperation.xaml
    /// </summary>
    public partial class PreInstallationOperation : IPage
    {
        private readonly IPreInstallationOperationViewModel _model;

        public PreInstallationOperation(INavigationProvider navigation, IPreInstallationOperationViewModel model)
        {
            // DataContext is set before InitializeComponent here, so bindings in the XAML find the
            // model already in place when they are created.
            DataContext = model;
            _model = model;
            InitializeComponent();

            var backButton = new PageButton(navigation.Back<ApiDatabase>, "Back");
            Buttons = new List<PageButton>
            {
                backButton
            };
        }

        public List<PageButton> Buttons { get; }

        private async void ManageApiServices(object sender, RoutedEventArgs e) => await _model.LoadPage(false);
        private async void ConfigurePatientApiAccess(object sender, RoutedEventArgs e) => await _model.LoadPage(true);
    }
}
