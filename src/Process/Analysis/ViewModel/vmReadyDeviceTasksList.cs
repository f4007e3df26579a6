/*
 * Backs a view listing device tasks whose Status is not 1, 2 or 4 and that are not archived,
 * optionally only the current user's, read through a virtualizing collection. From it the user
 * creates, edits, runs and prints tasks and imports tasks from LIMS. Deletion is two-step:
 * DeleteTasks queues the selected tasks' Ids in the items provider's MinusItems list, Undo drops
 * the last queued Id, and ConfirmDelete removes the queued tasks from their device models and the
 * database, then empties the list. Event handlers attached in the constructor are detached in
 * OnDispose.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ControlLibrary.Popups;
using DataAccess.Providers;
using Utilities.DataVirtualization;
using Utilities.MVVM;
using Utilities.SpecialCollections;
using Rotor.Helpers;
using Rotor.Interoperability;
using Rotor.Process.Analysis.View;
using Rotor.Process.Analysis.Localization;
using Rotor.Properties;
using DeviceHighDriverLib;
using DeviceHighDriverLib.Helpers;
using DeviceHighDriverLib.CommonControls.DeviceSelect;
using System.Windows;
using DeviceHighDriverLib.TaskRegistration;
using CommonLib;
using Rotor.ASTM;
using DataAccess.Entities;
using ControlLibrary;
using SubSonic.Query;

namespace Rotor.Process.Analysis.ViewModel
{
    public class vmReadyDeviceTasksList : MultiViewWorkspace<viewReadyDeviceTasksList>
    {
        #region Конструкторы
        public vmReadyDeviceTasksList()
        {
            // App.EventsManager is reached statically, so these subscriptions keep this instance
            // referenced until OnDispose removes them.
            App.EventsManager.OnRefreshTaskList += EventsManager_OnRefreshTaskList;
            App.EventsManager.OnTaskCreated += EventsManager_OnTaskCreated;

            SelectedTaskList = new SafeNotifiedCollection<DeviceTask>();

            ItemsProvider<DeviceTask> itemsProvider;

            // The two filters differ only in the CreatedBy condition, which limits the list to
            // tasks created by DataAccess.Environment.UserInfo when the setting is on.
            if (Settings.Default.FilterDataByUser)
            {
                itemsProvider = new ItemsProvider<DeviceTask>
                                  {
                                      SearchExpression = o => o.Status != 1 && o.Status != 2 && o.Status != 4 && o.IsArchived == 0 && o.CreatedBy == DataAccess.Environment.UserInfo
                                  };
            }
            else
            {
                itemsProvider = new ItemsProvider<DeviceTask>
                                  {
                                      SearchExpression = o => o.Status != 1 && o.Status != 2 && o.Status != 4 && o.IsArchived == 0
                                  };
            }

            DeviceTasks = new VirtualizingCollection<DeviceTask>(itemsProvider);

            base.DisplayName = ReadyDeviceTasksListRes.ReadyDeviceTasksText;
        }

        /// <summary>
        /// Moves the selection index to the new task's position in the list; SelectedTaskIndex
        /// raises no notification itself, hence the explicit OnPropertyChanged.
        /// </summary>
        private void EventsManager_OnTaskCreated(Object sender, DataEventArgs<DeviceTask> e)
        {
            if (e.Data != null)
            {
                SelectedTaskIndex = DeviceTasks.IndexOf(e.Data);
                OnPropertyChanged("SelectedTaskIndex");
            }
        }

        /// <summary>
        /// Clears the selection, reloads the collection and keeps the old index if it is still in
        /// range, otherwise uses 0; with index 5 and 3 tasks left after the refresh, the index
        /// becomes 0.
        /// </summary>
        private void EventsManager_OnRefreshTaskList(Object sender, EventArgs e)
        {
            int oldIndex = SelectedTaskIndex;
            SelectedTask = null;
            SelectedTaskList.Clear();
            DeviceTasks.Refresh();

            // DeviceTasks is still the same instance after Refresh, so the view is told explicitly
            // to read it again.
            OnPropertyChanged("DeviceTasks");
            SelectedTaskIndex = oldIndex < DeviceTasks.Count ? oldIndex : 0;
            OnPropertyChanged("SelectedTaskIndex");
        }
        #endregion Конструкторы

        #region Свойства
        public VirtualizingCollection<DeviceTask> DeviceTasks { get; private set; }

        /// <summary>
        /// A plain auto-property, so each place that sets it must call OnPropertyChanged for the
        /// view to follow.
        /// </summary>
        public int SelectedTaskIndex { get; set; }

        private DeviceTask selectedTask;
        public DeviceTask SelectedTask
        {
            get
            {
                return selectedTask;
            }
            set
            {
                // Notifies only on a real change; assigning the same task again raises nothing.
                if (selectedTask != value)
                {
                    selectedTask = value;
                    OnPropertyChanged<vmReadyDeviceTasksList>(o => o.SelectedTask);
                }
            }
        }

        /// <summary>
        /// Holds the multi-selection that DeleteTasks queues for deletion; the refresh handler
        /// clears it.
        /// </summary>
        public SafeNotifiedCollection<DeviceTask> SelectedTaskList { get; set; }
        #endregion Свойства

        /// <summary>
        /// When no editor can be built (model not ready or device choice cancelled), the current
        /// content stays as it is.
        /// </summary>
        protected void EditTask(DeviceTask task)
        {
            ITaskRegistration taskRegistrationViewModel = GetEditTaskViewModel(task);
            if (taskRegistrationViewModel != null)
                ChangeContent(taskRegistrationViewModel);
        }

        /// <summary>
        /// Builds the task editor for an existing task, or for a new task when task is null.
        /// Returns null when the device model is missing or cannot be initialized, or when the
        /// device choice is cancelled.
        /// </summary>
        public static ITaskRegistration GetEditTaskViewModel(DeviceTask task)
        {
            IRotorDeviceModel deviceModel;
            Device device;

            if (task != null)
            {
                deviceModel = App.GetDeviceModel(task.DeviceModel.Name, true);
                if (deviceModel == null || !deviceModel.IsInitialized)
                    return null;
                device = task.Device;
            }
            else
            {
                // The previous choice comes from settings so the selection dialog opens with it;
                // an empty device setting passes null.
                IRotorDeviceModel lastDeviceModel = App.GetDeviceModel(Settings.Default.SelectedDeviceModel, false);
                Device lastDevice = string.IsNullOrEmpty(Settings.Default.SelectedDevice) ? null
                                                 : DataAccess.Entities.Device.SingleOrDefault(o => o.Name == Settings.Default.SelectedDevice);

                DeviceSelectResult deviceSelectResult =
                    vmDeviceSelect.Show(lastDeviceModel, lastDevice, false);
                // A null model means the dialog ended without a choice.
                if (deviceSelectResult.SelectedDeviceModel == null)
                    return null;

                deviceModel = deviceSelectResult.SelectedDeviceModel;
                device = deviceSelectResult.SelectedDevice;

                if (!deviceModel.IsInitialized)
                {
                    // Initialization is tried once; if the model still reports not initialized, no
                    // editor is returned.
                    App.InitializeDeviceModel(deviceModel);
                    if (!deviceModel.IsInitialized)
                        return null;
                }

                // The choice is stored only after the model is ready, so a failed initialization
                // leaves the saved defaults unchanged.
                Settings.Default.SelectedDeviceModel = deviceModel.Name;
                Settings.Default.SelectedDevice = (device == null) ? null : device.Name;
                Settings.Default.Save();
            }

            ITaskRegistration taskRegistrationViewModel =
                    deviceModel.GetEditTaskViewModel(task, device);
            taskRegistrationViewModel.IsSimplifiedSamplesInputMode = App.SimplifiedSamplesInputMode;
            // Because this method is static, only the static RunTask(DeviceTask) overload can be
            // attached here; TaskRegistrationClosed detaches it when the editor closes.
            taskRegistrationViewModel.RunTask += RunTask;
            taskRegistrationViewModel.RequestClose += TaskRegistrationClosed;
            return taskRegistrationViewModel;
        }

        private static void TaskRegistrationClosed(object sender, EventArgs e)
        {
            ((ITaskRegistration)sender).RunTask -= RunTask;
        }

        public bool CanDoTaskAction()
        {
            return (SelectedTask != null);
        }

        /// <summary>
        /// A null task makes GetEditTaskViewModel ask for a device model and device first.
        /// </summary>
        public void NewTask()
        {
            EditTask(null);
        }

        public void DoPrintTask()
        {
            // The report window is not topmost and Show does not block, so the list stays usable
            // while it is open.
            vmDeviceTaskReport deviceTaskReportViewModel = new vmDeviceTaskReport(SelectedTask);
            PopupDialog window = PopupDialog.Create(deviceTaskReportViewModel);
            window.Topmost = false;
            window.Show();
        }

        public void EditTask()
        {
            EditTask(SelectedTask);
        }

        public void DeleteTasks()
        {
            // Nothing leaves the database here: the selected Ids are only queued in MinusItems
            // until ConfirmDelete, so Undo can still take them back.
            if (MessageBox.Show(ReadyDeviceTasksListRes.ConfirmDeleteTaskMessage, Rotor.Properties.Resources.WelcomeText, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // One Id is queued per selected task, so deleting three tasks at once takes three
                // Undo calls to restore them all.
                foreach (var t in SelectedTaskList)
                {
                    ((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems.Add(t.Id);
                }

                App.EventsManager.RefreshTaskList(this);
            }
        }

        public void RunTask()
        {
            RunTask(SelectedTask);
        }

        /// <summary>
        /// Returns false for a null task or for a device model that is missing or not initialized;
        /// otherwise returns the runner's result.
        /// </summary>
        private static bool RunTask(DeviceTask deviceTask)
        {
            if (deviceTask == null)
                return false;

            IRotorDeviceModel deviceModel = App.GetDeviceModel(deviceTask.DeviceModel.Name, true);
            if (deviceModel == null || !deviceModel.IsInitialized)
                return false;

            return TaskRunner.RunTask(deviceModel, deviceTask);
        }

        public bool UndoCanExecute()
        {
            return ((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems.Count > 0;
        }

        public void Undo()
        {
            // Only the most recently queued Id is removed, so Undo walks back queued deletions one
            // task at a time, newest first.
            if (((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems.Count > 0)
            {
                ((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems.RemoveAt(((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems.Count - 1);
                App.EventsManager.RefreshTaskList(this);
            }
        }

        protected override void OnDispose()
        {
            App.EventsManager.OnRefreshTaskList -= EventsManager_OnRefreshTaskList;
            App.EventsManager.OnTaskCreated -= EventsManager_OnTaskCreated;
        }

        public void ConfirmDelete()
        {
            if (((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems.Count > 0)
            {
                try
                {
                    // The finally block hides the dialog even when a deletion throws; MinusItems
                    // is then left uncleared, so the Ids stay queued.
                    ProgressBarDialog.Show();

                    // Loads all queued tasks in one query with an IN clause over the Ids in
                    // MinusItems.
                    var deviceTasks = (new Select(new ROTOR_DB_dboDB().Provider)).From<DeviceTask>().Where(DeviceTasksTable.IdColumn).In(((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems).ExecuteTypedList<DeviceTask>();

                    IRotorDeviceModel deviceModel;

                    foreach (var deviceTask in deviceTasks)
                    {
                        // A task whose device model is not found is still deleted from the
                        // database; only the device-side deletion is skipped.
                        deviceModel = App.GetDeviceModel(deviceTask.DeviceModel.Name, false);
                        if (deviceModel != null)
                            DeviceTaskManager.DeleteDeviceTask(deviceModel, deviceTask);

                        DataBaseHelper.DeleteDeviceTask(deviceTask);
                    }

                    ((ItemsProvider<DeviceTask>)DeviceTasks.ItemsProvider).MinusItems.Clear();
                }
                finally
                {
                    ProgressBarDialog.Hide();
                }
            }
        }

        #region LIMS

        /// <summary>
        /// Проверка возможности импорта задания из LIMS
        /// </summary>
        public bool CanImportLIMSTask()
        {
            return LisDataExchangeDriver.CanImportTaskFromLims();
        }

        /// <summary>
        /// Импортировать ли задания из LIMS?
        /// </summary>
        public bool ImportLIMSTaskIsOn
        {
            // Read straight from settings on each access, with no change notification.
            get
            {
                return Rotor.Properties.Settings.Default.IsImportLisTasks;
            }
        }

        /// <summary>
        /// Импорт задания из LIMS
        /// </summary>
        public void ImportLIMSTask()
        {
            LisDataExchangeDriver.RequestDeviceTaskFromLis("");
        }
        #endregion
    }
}
