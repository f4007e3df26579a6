/*
 * Code-behind that connects the ready-device-tasks list's WPF routed commands to its view model,
 * which it reaches by casting DataContext to vmReadyDeviceTasksList. CanExecute handlers enable a
 * command only when a DataContext is set and the view model agrees. Executed handlers forward
 * straight to view-model actions. Export and import skip the view model and call
 * DeviceTaskExportImport directly, with export taking the grid's selected items.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAccess.Entities;
using Rotor.Helpers;
using Rotor.Process.Analysis.ViewModel;

namespace Rotor.Process.Analysis.View
{
    /// <summary>
    /// Description for viewReadyDeviceTasksList.
    /// </summary>
    public partial class viewReadyDeviceTasksList : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="viewReadyDeviceTasksList"/> class.
        /// </summary>
        public viewReadyDeviceTasksList()
        {
            InitializeComponent();
        }

        private void TaskCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check short-circuits, so the cast runs only once a DataContext exists;
            // until then the command stays disabled.
            e.CanExecute = ((DataContext != null) && ((vmReadyDeviceTasksList)DataContext).CanDoTaskAction());
        }

        private void StartDeviceTask_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).RunTask();
        }

        private void Add_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).NewTask();
        }

        private void Edit_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).EditTask();
        }

        private void Delete_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).DeleteTasks();
        }

        private void PrintTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).DoPrintTask();
        }

        private void Undo_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).Undo();
        }


        private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Undo follows the same null guard, but its availability comes from UndoCanExecute
            // rather than CanDoTaskAction.
            e.CanExecute = ((DataContext != null) && ((vmReadyDeviceTasksList)DataContext).UndoCanExecute());
        }

        private void ConfirmDelete_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).ConfirmDelete();
        }

        private void ExportDeviceTask_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The grid's BindableSelectedItems are cast to IEnumerable<DeviceTask> and exported.
            // The false flag is the only difference from the handler below, which passes true.
            DeviceTaskExportImport.ExportDeviceTasks((IEnumerable<DeviceTask>)dgTask.BindableSelectedItems, false);
        }


        private void ExportDeviceTaskWithTechData_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DeviceTaskExportImport.ExportDeviceTasks((IEnumerable<DeviceTask>)dgTask.BindableSelectedItems, true);
        }

        private void ImportDeviceTask_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Import takes no selection and touches no view-model state; the helper does all the
            // work.
            DeviceTaskExportImport.ImportDeviceTasks();
        }

        private void ImportLIMSTask_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The LIMS import command is enabled only when a DataContext exists and
            // CanImportLIMSTask returns true.
            e.CanExecute = ((DataContext != null) && ((vmReadyDeviceTasksList)DataContext).CanImportLIMSTask());
        }

        private void ImportLIMSTask_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((vmReadyDeviceTasksList)DataContext).ImportLIMSTask();
        }
    }
}
