/*
 * Forwards the keyboard and command events of the barcode entry view to its vmBarcodeList
 * DataContext. Enter in the code field adds a code, and the routed commands enter or remove codes.
 * The buttons switch to manual entry or cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rotor.Process.Analysis.ViewModel;

namespace Rotor.Process.Analysis.View
{
    public partial class viewBarcodeList : UserControl
    {
        public viewBarcodeList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext on each use. The handlers expect it to be set by the time they run.
        /// </summary>
        private vmBarcodeList Model
        {
            get { return (vmBarcodeList)DataContext; }
        }

        // A scanner ends each code with Enter.
        private void Barcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Model.AddBarcode();
                // Marks the key handled so the Enter press is not processed any further along its
                // route.
                e.Handled = true;
            }
        }

        private void Enter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF can ask before the DataContext is assigned, so null is checked before the model
            // is used.
            e.CanExecute = DataContext != null && Model.CanEnter();
        }

        private void Enter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.Enter();
        }

        private void Remove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Depends only on the list box selection, not on the model.
            e.CanExecute = lbBarcodes.SelectedItem != null;
        }

        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selected item is one of the string codes in Barcodes.
            Model.RemoveBarcode((string)lbBarcodes.SelectedItem);
        }

        private void Manual_Click(object sender, RoutedEventArgs e)
        {
            Model.EnterManually();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Model.Cancel();
        }
    }
}
