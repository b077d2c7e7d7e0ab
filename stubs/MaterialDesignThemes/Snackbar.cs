// Stand-in for the MaterialDesignThemes package (not served here): shows the messages of a SnackbarMessageQueue.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Collapsed while its queue is empty; otherwise shows one message at a time.
    /// </summary>
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
                new PropertyMetadata(null, (d, e) => ((Snackbar)d).OnMessageQueueChanged(e)));

        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public Snackbar()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32));
            Foreground = Brushes.White;
            Padding = new Thickness(16, 8, 16, 8);
            Visibility = Visibility.Collapsed;

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(Snackbar)) { VisualTree = border };

            _timer.Tick += (sender, e) => ShowNext();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        private void OnMessageQueueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is SnackbarMessageQueue oldQueue)
            {
                oldQueue.MessageEnqueued -= OnMessageEnqueued;
            }

            if (e.NewValue is SnackbarMessageQueue newQueue)
            {
                newQueue.MessageEnqueued += OnMessageEnqueued;
                ShowNext();
            }
        }

        private void OnMessageEnqueued(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_timer.IsEnabled)
                {
                    ShowNext();
                }
            }));
        }

        private void ShowNext()
        {
            _timer.Stop();
            if (MessageQueue != null && MessageQueue.TryDequeue(out var content))
            {
                Content = content;
                Visibility = Visibility.Visible;
                _timer.Interval = MessageQueue.MessageDuration;
                // The display time keeps running while the pointer is over the bar. The package's
                // queue pauses a message's duration while the mouse is over the Snackbar.
                _timer.Start();
            }
            else
            {
                Content = null;
                Visibility = Visibility.Collapsed;
            }
        }
    }
}
