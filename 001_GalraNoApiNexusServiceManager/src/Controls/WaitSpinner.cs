/*
 * A UserControl overlay that starts collapsed and is built entirely in code: a translucent white
 * background around a centred stack of an indeterminate progress bar and a message line. Two
 * dependency properties drive it through change callbacks, IsBusy switching Visibility and Message
 * copying its text into the line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalraNo.Api.Nexus.ServiceManager.Controls
{
    /// <summary>
    /// A busy indicator laid over a page: a moving bar with an optional message. It shows only
    /// while IsBusy is true, and then covers what lies beneath it so that it can't be clicked.
    /// </summary>
    public class WaitSpinner : UserControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(WaitSpinner),
                new PropertyMetadata(false, (d, e) => ((WaitSpinner)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        /// <summary>
        /// The callback writes to _message, which the constructor creates before any binding can
        /// set Message.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(WaitSpinner),
                new PropertyMetadata(null, (d, e) => ((WaitSpinner)d)._message.Text = (string)e.NewValue));

        private readonly TextBlock _message;

        public WaitSpinner()
        {
            // Matches IsBusy's default of false; the callback runs only on a change, so without
            // this the overlay would show until IsBusy first became true.
            Visibility = Visibility.Collapsed;
            // An alpha of 0xB0 (176 of 255) leaves the page faintly visible beneath.
            Background = new SolidColorBrush(Color.FromArgb(0xB0, 0xFF, 0xFF, 0xFF));
            // In a parent Panel, this draws it above siblings left at the default ZIndex of 0.
            Panel.SetZIndex(this, 100);

            _message = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0) };
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 8 });
            panel.Children.Add(_message);
            Content = panel;
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }
    }
}
