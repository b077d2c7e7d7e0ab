/*
 * Code-behind for the error list. It binds the page to its view model and offers a single Back
 * button that is never disabled here.
 */
using System.Collections.Generic;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ErrorList.xaml
    /// </summary>
    public partial class ErrorList : IPage
    {
        public ErrorList(IErrorListViewModel model)
        {
            InitializeComponent();
            DataContext = model;

            Buttons = new List<PageButton>
            {
                new PageButton(model.Back, "Back")
            };
        }

        public List<PageButton> Buttons { get; }
    }
}
