/*
 * Page code-behind for a licensing step. It binds to a licensing view model and gives the host
 * page a Back button and a Next button. Next starts disabled and follows the model's Enabled
 * property. Back follows BackButtonEnabled. Both are updated through the model's PropertyChanged
 * event. Text edits disable Next and push the text into the model right away, and Validate
 * forwards a routed event to the model's Validate.
 */
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    ///<summary>
    /// Interaction logic for Licensing.xaml
    ///</summary>
    public partial class Licensing : IPage
    {
        private readonly ILicensingViewModel _model;
        private readonly PageButton _nextButton;

        public Licensing(ILicensingViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            _nextButton = new PageButton(model.NextPage, "Next", ButtonAlignment.Right) { Enabled = false};
            var backButton = new PageButton(model.Back, "Back");

            Buttons = new List<PageButton>
            {
                backButton,
                _nextButton,
            };

            // The property names are compared as plain strings, so a renamed model property would
            // stop updating its button without any error.
            model.PropertyChanged += (x, y) =>
                                     {
                                         if (y.PropertyName == "Enabled")
                                             _nextButton.Enabled = ((ILicensingViewModel)x).Enabled;
                                         else if (y.PropertyName == "BackButtonEnabled")
                                             backButton.Enabled = ((ILicensingViewModel)x).BackButtonEnabled;
                                     };
        }

        public List<PageButton> Buttons { get; }
        private void Validate(object sender, RoutedEventArgs e) => _model.Validate();

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Next stays disabled from each keystroke until the model raises Enabled again.
            // UpdateSource writes the text to the model on every change instead of waiting for the
            // binding's own trigger.
            _nextButton.Enabled = false;
            (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }
    }
}
