/*
 * Shows the licensed API users bound to the model, offers a Back button that calls the model, and
 * asks the model to sort the list when a column header is clicked.
 */
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for LicensedApiUsers.xaml
    /// </summary>
    public partial class LicensedApiUsers : UserControl, IPage
    {
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;
        private readonly ILicensedApiUsers _model;

        public List<PageButton> Buttons { get; }

        public LicensedApiUsers(ILicensedApiUsers model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
            var btnBack = new PageButton(() => { _model.Back(); }, "Back", ButtonAlignment.Left);
            Buttons = new List<PageButton> { btnBack };
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The padding header fills the space right of the last column and is not sortable.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // A new header, or one last sorted descending, sorts ascending; a second click on
                // the same header after ascending sorts descending.
                ListSortDirection direction =
                    !Equals(headerClicked, _lastHeaderClicked) || _lastDirection != ListSortDirection.Ascending
                        ? ListSortDirection.Ascending
                        : ListSortDirection.Descending;

                if (headerClicked.Column.Header is string header)
                {
                    // The header text without spaces is the sort key, e.g. "Last Name" becomes
                    // "LastName".
                    var sortBy = header.Replace(" ", string.Empty);
                    _model.SortListView(sortBy, direction);
                }
                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }
    }
}
