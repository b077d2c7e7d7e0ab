/*
 * Code-behind for the e-mail notification page. It binds the page to its view model and builds
 * Back, Next and Skip page buttons, with Next and Skip right-aligned. It turns all three buttons
 * off while the model reports Processing. The e-mail box, the validate action and the save action
 * are forwarded straight to the model, and the page holds no state of its own.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ClientNotification.xaml
    /// </summary>
    public partial class ClientNotification : IPage
    {
        private readonly IClientNotificationViewModel _model;

        public ClientNotification(IClientNotificationViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            var backButton = new PageButton(model.Back, "Back");
            var nextButton = new PageButton(model.NextPage, "Next", ButtonAlignment.Right);
            var skipButton = new PageButton(model.SkipPage, "Skip", ButtonAlignment.Right);

            Buttons = new List<PageButton>
            {
                backButton,
                nextButton,
                skipButton
            };

            // Reads Processing from the event sender cast to the view-model interface rather than
            // from _model. All three buttons always share the same enabled state.
            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(IClientNotificationViewModel.Processing))
                {
                    var processing = ((IClientNotificationViewModel)x).Processing;
                    backButton.Enabled = !processing;
                    nextButton.Enabled = !processing;
                    skipButton.Enabled = !processing;
                }
            };
        }

        public List<PageButton> Buttons { get; }

        /// <summary>
        /// A changed address loses its check mark until it is verified.
        /// </summary>
        private void Email_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Called on every keystroke with the box's full current text.
            _model.CheckEmailVerificationStatus(((TextBox)sender).Text);
        }

        private void ValidateEmail(object sender, RoutedEventArgs e) => _model.ValidateEmail();

        /// <summary>
        /// Passes the OTP box's text exactly as typed; any trimming is left to the model.
        /// </summary>
        private void ValidateAndSave(object sender, RoutedEventArgs e) => _model.ValidateAndSave(Otp.Text);
    }
}
