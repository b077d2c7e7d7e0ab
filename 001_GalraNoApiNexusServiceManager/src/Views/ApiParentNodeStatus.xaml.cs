/*
 * WPF page that binds to a status view model, offers a single Back page button, and passes
 * log-browsing and uninstall clicks to the model, keeping the Back button's enabled state matched
 * to the model's Enabled property.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ApiParentNodeStatus.xaml
    /// </summary>
    public partial class ApiParentNodeStatus : IPage
    {
        private static string _previousAttemptedService = string.Empty;
        private readonly IApiParentNodeStatusViewModel _model;

        public ApiParentNodeStatus(IApiParentNodeStatusViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
            PageButton backButton = new PageButton(model.Back, "Back");
            Buttons = new()
            {
                backButton
            };
            // Only Enabled changes are copied to the Back button; the sender is cast to the model
            // interface, so this relies on the model raising the event with itself as sender.
            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(_model.Enabled))
                {
                    backButton.Enabled = ((IApiParentNodeStatusViewModel)x).Enabled;
                }
            };
        }

        public List<PageButton> Buttons { get; }

        private void BrowseLogs(object sender, RoutedEventArgs e)
        {
            _model.BrowseLogs();
        }

        /// <summary>
        /// The handler is async void, so the click returns at the first await while the uninstall
        /// continues.
        /// </summary>
        private async void UninstallServices(object sender, RoutedEventArgs e)
        {
            await _model.UninstallServices();
        }
    }
}
