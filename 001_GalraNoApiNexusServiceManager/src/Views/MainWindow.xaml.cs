using GalraNo.Api.Nexus.Installer.SecurityHelper.Client;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IMainWindow
    {
        private readonly IMainWindowViewModel _model;
        private readonly ILogger _logger;
        private bool _closing;

        public MainWindow(IMainWindowViewModel model, ILogger logger)
        {
            InitializeComponent();
            DataContext = model;
            _model = model;
            _logger = logger;
        }

        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            // Releasing mouse capture and sending a caption hit lets the borderless window be
            // dragged by its title bar.
            Win32Helper.ReleaseCapture();
            Win32Helper.SendMessage(new WindowInteropHelper(this).Handle,
                                Win32Helper.WM_NCLBUTTONDOWN, Win32Helper.HT_CAPTION, 0);
        }

        private void CloseWindow(object sender, RoutedEventArgs e) => Close();

        private void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                SystemCommands.RestoreWindow(this);
            else
                SystemCommands.MaximizeWindow(this);
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e) => SystemCommands.MinimizeWindow(this);

        /// <summary>
        /// Closing is cancelled and the window hidden while the helper service is removed; Close is
        /// called again afterwards and the flag lets that second pass through.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            // Without this guard the re-entrant Close would start another removal and cancel
            // forever.
            if (_closing) return;
            Visibility = Visibility.Hidden;
            _closing = true;
            e.Cancel = true;

            try
            {
                _logger?.Info("Uninstalling security helper service");
                // ContinueWith runs Close whether removal succeeded or faulted, so the window
                // always closes; the continuation then rethrows the removal's exception.
                await SecurityServiceProvider.RemoveService().ContinueWith(task => { Dispatcher.Invoke(Close); task.GetAwaiter().GetResult(); });
                _logger?.Info("Successfully uninstalled security helper service");
            }
            catch (Exception ex)
            {
                // A failed removal is logged here after Close; the window stays hidden and
                // cancelled only if an exception escapes before the continuation runs.
                _logger?.Error("Unable to remove security helper service", ex);
            }

        }
    }
}
