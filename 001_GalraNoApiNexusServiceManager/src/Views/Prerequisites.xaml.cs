/*
 * Builds the prerequisites page's button bar from the view model's Next and RunCheck commands and
 * keeps the two buttons' enabled state in step with the view model. Two PropertyChanged handlers
 * react to changes of Enabled and Processing and update the buttons, which the page exposes
 * through Buttons.
 */
using GalraNo.Api.Nexus.ServiceManager.Controls;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    public partial class Prerequisites : UserControl, IPage
    {
        public Prerequisites(IPrerequisitesViewModel prerequisitesViewModel)
        {
            InitializeComponent();
            DataContext = prerequisitesViewModel;

            var nextButton = new PageButton(prerequisitesViewModel.Next, "Next", ButtonAlignment.Right);
            var runCheckButton = new PageButton(prerequisitesViewModel.RunCheck, "Run Check", ButtonAlignment.Right);
            
            Buttons = new List<PageButton>
            {
                nextButton,
                runCheckButton,
            };

            prerequisitesViewModel.PropertyChanged += new PropertyChangedEventHandler(delegate (Object vm, PropertyChangedEventArgs e)
            {
                // An Enabled change sets Next straight from Enabled, without looking at
                // Processing.
                if (e.PropertyName == nameof(PrerequisitesViewModel.Enabled))
                {
                    // The sender is cast to the concrete PrerequisitesViewModel, so this handler
                    // needs the event to be raised with that class as sender, or the cast throws
                    // InvalidCastException.
                    var viewmodel = (PrerequisitesViewModel)vm;
                    nextButton.Enabled = viewmodel.Enabled;
                }
            });

            // Processing overrides both buttons; when Processing ends, Next re-enables only if
            // Enabled is true.
            prerequisitesViewModel.PropertyChanged += new PropertyChangedEventHandler(delegate (Object vm, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(PrerequisitesViewModel.Processing))
                {
                    var viewModel = (IPrerequisitesViewModel)vm;
                    nextButton.Enabled = !viewModel.Processing && viewModel.Enabled;
                    runCheckButton.Enabled = !viewModel.Processing;
                }
            });
        }

        public List<PageButton> Buttons { get; }
    }

}
