/*
 * Code-behind for the results list. Each routed command gets a CanExecute handler, which first
 * checks that a DataContext is set and then asks vmResultsList, and an Executed handler that
 * forwards to the matching view-model method. The three export commands first ask for a CSV path
 * and pass it on only when the dialog was confirmed, so the view model never sees a cancelled
 * export.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Rotor.Process.Processing.ViewModel;

namespace Rotor.Process.Processing.View
{
    public partial class viewResultList : UserControl
    {
        public viewResultList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext on every read, so it follows a DataContext swapped at run time; a
        /// DataContext of another type throws InvalidCastException here.
        /// </summary>
        private vmResultsList Model
        {
            get { return (vmResultsList)DataContext; }
        }

        // The CSV file the results are written to; null when the user cancels.
        private static string AskExportFile()
        {
            // DefaultExt makes the dialog append .csv when the user types a name without an
            // extension.
            var dialog = new SaveFileDialog { DefaultExt = "csv", Filter = "CSV|*.csv" };
            // ShowDialog returns a nullable bool; comparing with true treats both false and null
            // as a cancel.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void SelectedSample_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check must come first: with no DataContext, Model is null and the call
            // would throw a NullReferenceException.
            e.CanExecute = DataContext != null && Model.CanExecuteCmdWithSelectedSample();
        }

        private void SelectedTask_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike the other rules, this one is decided here in the view: task commands are
            // enabled only while the list is grouped by tasks and a task is selected.
            e.CanExecute = DataContext != null && Model.IsGroupedByTasks && Model.SelectedTask != null;
        }

        private void SelectedOrder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && Model.CanExecuteCmdWithSelectedOrder();
        }

        private void AllResults_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && Model.CanExecuteCmdWithAllResults();
        }

        private void SendResultsToLis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Sending to the LIS is gated only by the view model's CanSendResultsToLis, on top of
            // the DataContext check.
            e.CanExecute = DataContext != null && Model.CanSendResultsToLis();
        }

        private void DeAuthorizeResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.DeAuthorizeResults();
        }

        private void DeAuthorizeTaskResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.DeAuthorizeTaskResults();
        }

        private void DeAuthorizeOrderResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.DeAuthorizeOrderResults();
        }

        private void PrintSelectedSampleResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.PrintSelectedSampleResults();
        }

        private void PrintSampleResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.PrintSampleResults();
        }

        private void PrintResultsBlank_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.PrintResultsBlank();
        }

        private void PrintAllResultsBlank_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.PrintAllResultsBlank();
        }

        private void ExportResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var file = AskExportFile();
            if (file != null)
            {
                Model.ExportResults(file);
            }
        }

        private void ExportAllResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var file = AskExportFile();
            if (file != null)
            {
                Model.ExportAllResults(file);
            }
        }

        private void ExportOrderResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var file = AskExportFile();
            if (file != null)
            {
                Model.ExportOrderResults(file);
            }
        }

        private void SendResultsToLis_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Model.SendResultsToLis();
        }
    }
}
