/*
 * Code-behind for the environment list. It binds the page to its view model and builds a Back
 * button and a right-aligned add-environment button. A tagged element's click loads an instance,
 * and a newly picked drive runs the model's drive-changed command.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for Environments.xaml
    /// </summary>
    public partial class Environments : IPage
    {
        private readonly IEnvironmentViewModel _model;

        public Environments(IEnvironmentViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            var backButton = new PageButton(model.Back, "Back");
            // Right alignment places it opposite Back.
            var addButton = new PageButton(model.AddNewEnvironment, "Add a New Environment", ButtonAlignment.Right);

            Buttons = new List<PageButton>
            {
                backButton,
                addButton
            };

            // Neither button can leave the page while the installed environments are being read.
            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(IEnvironmentViewModel.Processing))
                {
                    backButton.Enabled = !((IEnvironmentViewModel)x).Processing;
                    addButton.Enabled = !((IEnvironmentViewModel)x).Processing;
                }
            };
        }

        public List<PageButton> Buttons { get; }

        private void LoadInstance(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag must be a string, or null. Any other type makes this cast
            // throw.
            _model.LoadInstance((string)((FrameworkElement)sender).Tag);
        }

        private void InstallationDrive_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The binding has already stored the picked drive in InstallationDrive.
            if (e.AddedItems.Count > 0)
            {
                _model.InstallationDriveChangedCommand.Execute(null);
            }
        }
    }
}
