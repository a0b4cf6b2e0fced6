/*
 * Code-behind for a user control that arranges a search panel, a list of chosen items, an upload
 * button and link-text inputs in a grid. Two flags adjust the layout or visibility from their
 * setters. Clicks in the chosen-items list are passed to the view model's removal command.
 */
using System.Windows;
using System.Windows.Controls;
using ObdaDor.OutlookAddin.Proxy;
using System.Diagnostics.CodeAnalysis;

namespace ObdaDor.OutlookAddin.Controls
{
    /// <summary>
    /// Interaction logic for SelectPresentation.xaml
    /// </summary>
    public partial class SelectPresentation : UserControl
    {
        private bool _showSelectedFirst;
        private bool _showLinkText = true;

        public SelectPresentation()
        {
            InitializeComponent();
        }

        public bool ShowSelectedFirst
        {
            get { return this._showSelectedFirst; }
            set
            {
                this._showSelectedFirst = value;
                // Only a true value rearranges the grid. A false value just stores the flag and
                // leaves the layout as it already is.
                if (this._showSelectedFirst)
                {
                    // The chosen-items label and list box share row 0, above the search panel in
                    // row 1 and the upload button in row 2.
                    selectPresentationPanel.SetValue(Grid.RowProperty, 1);
                    selectedPresentationsTextBlock.SetValue(Grid.RowProperty, 0);
                    selectedPresentationsListBox.SetValue(Grid.RowProperty, 0);
                    selectedPresentationsListBox.Margin = new Thickness(0, 0, 0, 15);
                    uploadButton.SetValue(Grid.RowProperty, 2);

                    // Row 0 sizes to its content with a 30-pixel floor, and row 1 is fixed at 150
                    // pixels.
                    firstRow.Height = new GridLength(1, GridUnitType.Auto);
                    firstRow.MinHeight = 30.0;
                    secondRow.Height = new GridLength(150, GridUnitType.Pixel);
                    thirdRow.Height = new GridLength(1, GridUnitType.Auto);
                }
            }
        }

        public bool ShowLinkText
        {
            get { return this._showLinkText; }
            set
            {
                this._showLinkText = value;
                // Collapsed removes these elements from layout. Setting the flag back to true does
                // not make them visible again.
                if (this._showLinkText == false)
                {
                    textToDisplayTextBlock.Visibility = Visibility.Collapsed;
                    textToDisplayTextBox.Visibility = Visibility.Collapsed;
                    textToDisplayWatermarkBlock.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Clicking an item under "Selected Assets" removes it; the SelectedItem binding has set
        /// PresentationToRemove by then.
        /// </summary>
        private void SelectedPresentationsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the DataContext is not this view model, the click does nothing.
            var viewModel = DataContext as SelectPresentationViewModel;
            if (viewModel != null)
            {
                viewModel.SelectedPresentationsSelectionChangedCommand.Execute(null);
            }
        }
    }
}
