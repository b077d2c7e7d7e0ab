/*
 * Page for the Gcn step: it binds its view model as DataContext and offers Back and Next buttons
 * wired to the model's Back and NextPage, with Next on the right.
 */
using System.Collections.Generic;
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Views.View
{
    /// <summary>
    /// Interaction logic for Gcn.xaml
    /// </summary>
    public partial class Gcn : IPage
    {
        public Gcn(IGcnViewModel model)
        {
            InitializeComponent();
            DataContext = model;

            var backButton = new PageButton(model.Back, "Back");
            var nextButton = new PageButton(model.NextPage, "Next", ButtonAlignment.Right);

            Buttons = new List<PageButton>
            {
                backButton,
                nextButton
            };

            // Both buttons follow the model's Processing flag and are disabled while it is true;
            // other property changes are ignored.
            model.PropertyChanged += (x, y) =>
            {
                if (y.PropertyName == nameof(IGcnViewModel.Processing))
                {
                    backButton.Enabled = !((IGcnViewModel)x).Processing;
                    nextButton.Enabled = !((IGcnViewModel)x).Processing;
                }
            };
        }

        public List<PageButton> Buttons { get; }
    }
}
