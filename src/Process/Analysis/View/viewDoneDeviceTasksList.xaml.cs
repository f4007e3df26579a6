/*
 * Code-behind for a WPF list of completed device tasks that forwards routed commands to the
 * vmDoneDeviceTasksList held in DataContext. The CanExecute handlers report false while
 * DataContext is null, but the execute handlers cast it without a check. Export and import go to
 * the static DeviceTaskExportImport helper. Column filter values are pushed to the view model
 * whenever dgTask applies them and read back when a column filter registers, so the view model
 * holds the filter state.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ControlLibrary.DataGridExtensions;
using ControlLibrary.DataGridExtensions.DataGridFilters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using Rotor.Process.Analysis.ViewModel;
using DataAccess;
using DataAccess.Entities;
using Rotor.Helpers;
using Utilities;

namespace Rotor.Process.Analysis.View
{
    /// <summary>
    /// Interaction logic for viewDoneDeviceTasksList.xaml
    /// </summary>
    public partial class viewDoneDeviceTasksList : UserControl
    {
        public viewDoneDeviceTasksList()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent because dgTask is created there; every filter
            // application is then forwarded to UpdateFilter.
            dgTask.FilterApplied += dgTask_FilterApplied;
        }

        #region ButtonEvents

        private void TaskCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check keeps the cast view model from being dereferenced before DataContext
            // is assigned, so the commands stay disabled until then.
            e.CanExecute = DataContext != null && ((vmDoneDeviceTasksList) DataContext).CanDoTaskAction();
        }


        /// <summary>
        /// Execute handlers cast DataContext directly; a DataContext of another type throws
        /// InvalidCastException here and in the handlers below.
        /// </summary>
        private void Edit_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList) DataContext).EditTask();
        }

        private void Add_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList) DataContext).NewTask();
        }

        private void Delete_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList) DataContext).DeleteTasks();
        }

        private void View_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList) DataContext).ViewTask();
        }

        private void Undo_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList) DataContext).Undo();
        }

        private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((vmDoneDeviceTasksList) DataContext).UndoCanExecute();
        }

        private void FilterList_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((vmDoneDeviceTasksList)DataContext).CanFilterList();
        }

        private void FilterList_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList)DataContext).FilterList();
        }

        /// <summary>
        /// The command parameter must be a DeviceTaskMethodic or null, otherwise the cast throws.
        /// </summary>
        private void SetCalibrationRun_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList)DataContext).SetCalibrationRun((DeviceTaskMethodic)e.Parameter);
        }

        private void ConfirmDelete_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList)DataContext).ConfirmDelete();
        }

        private void RepeatTaskAnalyze_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmDoneDeviceTasksList)DataContext).RepeatTaskAnalyze();
        }

        private void RepeatTaskAnalyze_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((vmDoneDeviceTasksList)DataContext).CanRepeatTaskAnalyze();
        }

        private void ExportDeviceTask_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Exports the rows currently selected in dgTask; the flag is false here and true in
            // the next handler, the only difference between the two exports.
            DeviceTaskExportImport.ExportDeviceTasks((IEnumerable<DeviceTask>)dgTask.BindableSelectedItems, false);
        }

        private void ExportDeviceTaskWithTechData_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DeviceTaskExportImport.ExportDeviceTasks((IEnumerable<DeviceTask>)dgTask.BindableSelectedItems, true);
        }

        private void ImportDeviceTask_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Import takes nothing from the grid or the view model.
            DeviceTaskExportImport.ImportDeviceTasks();
        }

        #endregion

        #region DataGridFilter

        private void dgTask_FilterRegistered(DataGridColumnFilter columnFilter)
        {
            // Looks up a stored value by the column's FilterId; null means nothing was saved, and
            // the column keeps its default value.
            var savedValue = ((vmDoneDeviceTasksList) DataContext).getFilter(columnFilter.FilterId);
            if (savedValue != null)
            {
                columnFilter.Value = savedValue;
            }
        }

        /// <summary>
        /// The view model receives the complete set of current filter values, which is what
        /// getFilter later returns when columns register again.
        /// </summary>
        private void dgTask_FilterApplied(FilteredDataGrid sender, IEnumerable<BasicFilterValue> basicFilterValues)
        {
            ((vmDoneDeviceTasksList) DataContext).UpdateFilter(basicFilterValues);
        }


        #endregion
    }
}
