// Stand-in for the MaterialDesignThemes package (not served here): a host that shows a dialog over its own content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Show puts the dialog content on a shaded layer over the host's own content and returns a
    /// task that completes with the parameter of CloseDialogCommand when the dialog is closed.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));

        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

        /// <summary>
        /// Registered with default metadata, so a binding on IsOpen is one-way unless Mode says
        /// otherwise. The package's IsOpen binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost));

        private static readonly List<DialogHost> LoadedInstances = new List<DialogHost>();

        private TaskCompletionSource<object> _closed;

        static DialogHost()
        {
            CommandManager.RegisterClassCommandBinding(typeof(DialogHost),
                new CommandBinding(CloseDialogCommand, (sender, e) => ((DialogHost)sender).Close(e.Parameter)));
        }

        public DialogHost()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var overlay = new FrameworkElementFactory(typeof(Grid));
            overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });

            var dialog = new FrameworkElementFactory(typeof(Border));
            dialog.SetValue(Border.BackgroundProperty, Brushes.White);
            dialog.SetValue(Border.PaddingProperty, new Thickness(16));
            dialog.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            dialog.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var dialogContent = new FrameworkElementFactory(typeof(ContentPresenter));
            dialogContent.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent))
            {
                RelativeSource = RelativeSource.TemplatedParent
            });

            dialog.AppendChild(dialogContent);
            overlay.AppendChild(dialog);
            root.AppendChild(overlay);
            Template = new ControlTemplate(typeof(DialogHost)) { VisualTree = root };

            Loaded += (sender, e) => LoadedInstances.Add(this);
            Unloaded += (sender, e) => LoadedInstances.Remove(this);
        }

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Shows content in the loaded host whose Identifier equals dialogIdentifier.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            // When several loaded hosts share the identifier (null included), this stub picks the
            // first. The package instead throws InvalidOperationException about multiple viable
            // DialogHosts.
            var host = LoadedInstances.FirstOrDefault(h => Equals(h.Identifier, dialogIdentifier));
            if (host == null)
            {
                throw new InvalidOperationException($"No loaded DialogHost has the Identifier '{dialogIdentifier}'.");
            }

            if (host.IsOpen)
            {
                throw new InvalidOperationException("DialogHost is already open.");
            }

            host._closed = new TaskCompletionSource<object>();
            host.DialogContent = content;
            host.IsOpen = true;
            return host._closed.Task;
        }

        private void Close(object result)
        {
            IsOpen = false;
            DialogContent = null;
            _closed?.TrySetResult(result);
            _closed = null;
        }
    }
}
