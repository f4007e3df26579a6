/*
 * Routes the WPF command events of a task results view to its view model and supplies two helpers
 * used by its XAML. Most handlers cast DataContext to IRunResultsViewModel and forward the call.
 * The CanExecute handlers first check that DataContext is non-null, so a view without a model
 * shows disabled commands instead of throwing. Two handlers differ: SetCalibrationRun casts to the
 * concrete vmDeviceTaskResults, and the filter-recalculation command acts on the RunData in the
 * sender's own DataContext. GetMarginConverter turns a bound double into a top margin, and
 * TaskMethodicContentTemplateSelector picks a template from the enclosing view's resources by the
 * item's type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DataAccess.Entities;
using Rotor.Commands;
using Rotor.Process.Analysis.ViewModel;
using Utilities.Helpers;

namespace Rotor.Process.Analysis.View
{
    /// <summary>
    /// Interaction logic for viewDeviceTaskResults.xaml
    /// </summary>
    public partial class viewDeviceTaskResults : UserControl
    {
        public viewDeviceTaskResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plain auto-property with no change notification, so a binding sees only the value held
        /// when the binding is evaluated, not later assignments.
        /// </summary>
        public Visibility ResultsVisibility
        {
            get;
            set;
        }

        private void Edit_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).EditTask();
        }

        private void ValidateResults_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The && chain stops at the first false, so the view model is asked only when both a
            // DataContext and a command parameter are present; otherwise the validate command
            // stays disabled.
            e.CanExecute = this.DataContext != null && e.Parameter != null && ((IRunResultsViewModel)this.DataContext).CanExecuteValidateCommand((ValidateCommandParameter)e.Parameter);
        }

        private void ValidateResults_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).Validate((ValidateCommandParameter)e.Parameter);
        }

        private void ValidateAllResults_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).ValidateAll((ValidateCommandParameter)e.Parameter);
        }

        private void SaveSourceDataFile_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).SaveSourceDataFile();
        }

        private void SaveSourceDataFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanSaveSourceDataFile();
        }

        private void EditParametersAndRecalculateTask_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).RecalculateWithoutOpeningInDeviceSoftware();
        }

        private void EditParametersAndRecalculateTask_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanRecalculate();
        }

        private void ValidateAllResults_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same guard as single-result validation, but the decision comes from the view model's
            // validate-all check.
            e.CanExecute = this.DataContext != null && e.Parameter != null && ((IRunResultsViewModel)this.DataContext).CanExecuteValidateAllCommand((ValidateCommandParameter)e.Parameter);
        }

        private void RepeatAnalyze_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).RepeatAnalyze();
        }

        private void RepeatAnalyze_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanExecuteRepeatAnalyzeCommand();
        }

        private void RepeatTaskAnalyze_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).RepeatTaskAnalyze();
        }

        private void RepeatTaskAnalyze_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanExecuteRepeatTaskAnalyzeCommand();
        }

        private void ViewOldResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).ViewOldResults();
        }

        private void ViewOldResults_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanExecuteViewOldResults();
        }

        /// <summary>
        /// The graph window may change the estimates of the curves, so the rows are drawn anew after it closes.
        /// </summary>
        private void Result_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The DataGrid is found by walking up the visual tree from the double-clicked row, and
            // the row's Item must be a SampleResult_ByTask or the cast on the next line throws.
            DataGrid grid = VisualHelper.GetVisualParent<DataGrid>((DataGridRow)sender);
            ((IRunResultsViewModel)this.DataContext).ShowSampleGraphResults((SampleResult_ByTask)((DataGridRow)sender).Item);
            grid.Items.Refresh();
        }

        /// <summary>
        /// This handler casts to the concrete vmDeviceTaskResults, so it works only when that class
        /// is the DataContext; another IRunResultsViewModel implementation would raise
        /// InvalidCastException.
        /// </summary>
        private void SetCalibrationRun_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDeviceTaskResults)this.DataContext).SetCalibrationRun();
        }

        private void ValidateTaskResults_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).ValidateTask((ValidateCommandParameter)e.Parameter);
        }

        private void ValidateTaskResults_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike the two validate handlers above, e.Parameter is not tested before the cast,
            // so the decision about a missing parameter rests with CanValidateTask.
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanValidateTask((ValidateCommandParameter)e.Parameter);
        }

        private void RepeatAnalyze4All_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).RepeatAnalyze4All();
        }

        private void RepeatAnalyze4All_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanRepeatAnalyze4All();
        }

        /// <summary>
        /// Uses the sender's DataContext rather than the view's, so each element that raises the
        /// command recalculates its own RunData; the hard cast assumes that context is a RunData.
        /// </summary>
        private void RecalculateOnFilterChanged_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((RunData)((FrameworkElement)sender).DataContext).Recalculate();
        }

        private void RecalculateOnFilterChanged_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The as-cast makes any context other than RunData disable the command instead of
            // throwing.
            RunData runData = ((FrameworkElement)sender).DataContext as RunData;
            e.CanExecute = runData != null && runData.CanRecalculate();
        }

        private void CopyFakeResults_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).CopyFakeResults();
        }

        private void Apply_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).ApplyResultsChanges();
        }

        private void Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanExecuteApplyResultsChanges();
        }

        private void ShowComments_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).ShowComments();
        }

        private void ShowComments_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanShowComments();
        }

        private void CopyFakeResults_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext != null && ((IRunResultsViewModel)this.DataContext).CanCopyFakeResults();
        }

        /// <summary>
        /// The as-cast hands null to ExportDetailsToExcel when the parameter is not a
        /// DeviceTaskMethodic.
        /// </summary>
        private void ExportDetailsToExcel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).ExportDetailsToExcel(e.Parameter as DeviceTaskMethodic);
        }

        private void PrintTaskResults_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((IRunResultsViewModel)this.DataContext).PrintTaskResults();
        }

        private void PrintTaskResults_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Printing needs only a view model; no further condition is checked.
            e.CanExecute = this.DataContext != null;
        }
    }

    /// <summary>
    /// One-way multi-binding converter: ConvertBack throws, so a binding that uses it must not
    /// write back.
    /// </summary>
    [ValueConversion(typeof(double), typeof(Thickness))]
    public class GetMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only values[0] is used and it must be a boxed double or the cast throws; the top
            // margin is that value plus 12 and the other sides are 1, so 30 becomes Thickness(1,
            // 42, 1, 1).
            double v = (double)values[0];
            return new Thickness(1, v + 12, 1, 1);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TaskMethodicContentTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Templates are read from the nearest viewDeviceTaskResults above the container in the
            // visual tree; outside such a view the selector returns null and no template is chosen
            // here.
            viewDeviceTaskResults view = VisualHelper.GetVisualParent<viewDeviceTaskResults>(container as Visual);
            if (view == null) return null;
            // The type tests run in order, DetailedResult first and then RunResults; every other
            // item, null included, gets the graph template.
            if (item is DetailedResult)
            {
                return view.Resources["viewDetailedResults"] as DataTemplate;
            }
            else if (item is RunResults)
                return view.Resources["viewResultList"] as DataTemplate;
            else
                return view.Resources["viewGraphResult"] as DataTemplate;
        }
    }
}
