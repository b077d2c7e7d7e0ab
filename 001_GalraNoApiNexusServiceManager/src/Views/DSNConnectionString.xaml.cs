/*
 * Code-behind for the DSN list page. It binds the page to its view model and builds Back, Next and
 * Skip page buttons that are all disabled while the model reports Processing. Each row's Add, Edit
 * and Delete button finds its DSNDetail through its own DataContext and passes that row's values
 * to the model.
 */
using System.Collections.Generic;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for DSNConnectionString.xaml. Add and Edit open the DSNDatabase dialog in
    /// the main window's DialogHost.
    /// </summary>
    public partial class DSNConnectionString : IPage
    {
        private readonly IDSNConnectionStringViewModel _model;

        public DSNConnectionString(IDSNConnectionStringViewModel model)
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

            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(IDSNConnectionStringViewModel.Processing))
                {
                    var processing = ((IDSNConnectionStringViewModel)x).Processing;
                    backButton.Enabled = !processing;
                    nextButton.Enabled = !processing;
                    skipButton.Enabled = !processing;
                }
            };
        }

        public List<PageButton> Buttons { get; }

        /// <summary>
        /// Throws InvalidCastException if the clicked element's DataContext is not a DSNDetail. The
        /// row buttons therefore have to sit inside an item template bound to DSNDetail.
        /// </summary>
        private static DSNDetail Row(object sender) => (DSNDetail)((FrameworkElement)sender).DataContext;

        /// <summary>
        /// Add passes only the row's DSN; Edit also passes its current connection string.
        /// </summary>
        private async void AddButton_Click(object sender, RoutedEventArgs e) => await _model.AddButton_Click(Row(sender).DSN);

        /// <summary>
        /// Row is evaluated twice on the same sender, so both values come from the same item.
        /// </summary>
        private async void EditButton_Click(object sender, RoutedEventArgs e) => await _model.EditButton_Click(Row(sender).DSN, Row(sender).ConnectionString);

        /// <summary>
        /// Delete is synchronous, unlike Add and Edit, which are awaited.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e) => _model.DeleteButton_Click(Row(sender).DSN);
    }
}
