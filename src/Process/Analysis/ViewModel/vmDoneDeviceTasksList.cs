/*
 * Shows a paged list of device tasks that excludes status 0, status 3 and archived tasks, and can
 * be limited to the current user's tasks. An ItemsProvider holding that search expression and a
 * launch-date filter feeds a VirtualizingCollection. In series mode, a methodic or series picked
 * in a popup narrows each query through a join added in provider_OnQueryConstructed. Deleting only
 * collects task ids in the provider's MinusItems, where Undo can take them back. ConfirmDelete
 * then removes those tasks from their device and from the database. The launch-date range is kept
 * in static fields, so each new list starts from the range last written by UpdateFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Windows;

using Utilities.MVVM;
using Utilities.DataVirtualization;
using Utilities.SpecialCollections;
using ControlLibrary.DataGridExtensions.DataGridFilters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using ControlLibrary.Popups;
using CommonLib;
using DeviceHighDriverLib.Helpers;

using DataAccess.Entities;
using DataAccess.Enums;
using DataAccess.Entities.Queries;
using DataAccess.Providers;
using Rotor.Process.Analysis.Localization;
using Rotor.Process.Analysis.View;
using Rotor.Interoperability;

using DeviceHighDriverLib.CommonControls;

using System.Linq.Expressions;
using Rotor.Reports;
using Rotor.Reports.DataSources;
using DeviceHighDriverLib;
using SubSonic.Extensions;

namespace Rotor.Process.Analysis.ViewModel
{
    public class vmDoneDeviceTasksList : MultiViewWorkspace<viewDoneDeviceTasksList>
    {
        /// <summary>
        /// Static, so every instance shares the range. Its default runs from seven days before to
        /// today, evaluated once when the class is first used.
        /// </summary>
        private static DateTime launchDateFrom = DateTime.Today.AddDays(-7);
        public static DateTime LaunchDateFrom
        {
            get { return launchDateFrom; }
            set { launchDateFrom = value; }
        }
      
        private static DateTime launchDateTo = DateTime.Today;
        public static DateTime LaunchDateTo {
            get { return launchDateTo; }
            set { launchDateTo = value; }
        }

        public Boolean IsSimplifiedSamplesInputMode { get { return App.SimplifiedSamplesInputMode; } }

        public vmDoneDeviceTasksList(){
            // These subscriptions keep this instance reachable from App.EventsManager until
            // OnDispose removes them.
            App.EventsManager.OnRefreshTaskList += new EventHandler(EventsManager_OnRefreshTaskList);
            App.EventsManager.OnTaskCompleted += new EventHandler<DataEventArgs<DeviceTask>>(EventsManager_OnTaskCompleted);
            SelectedTaskList = new SafeNotifiedCollection<DeviceTask>();

            ItemsProvider<DeviceTask> provider;
            // With the FilterDataByUser setting on, only tasks whose creator equals the current
            // user are queried. Both branches keep the same status and archive conditions.
            if (Properties.Settings.Default.FilterDataByUser)
                provider = new ItemsProvider<DeviceTask>()
                {
                    SearchExpression = o => o.Status != 0 && o.Status != 3 && o.IsArchived == 0 && o.CreatedBy == DataAccess.Environment.UserInfo
                };
            else
                provider = new ItemsProvider<DeviceTask>()
                {
                    SearchExpression = o => o.Status != 0 && o.Status != 3 && o.IsArchived == 0
                };


            filterData = new List<BasicFilterValue>();           
            // Seeded from the static range, so reopening the list restores the dates last applied.
            var launchDateFilter = new ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter.DateTimeFilterValue()
            {
                PropertyName = "LaunchDate",
                MinValue = LaunchDateFrom,
                MaxValue = LaunchDateTo
            };
            filterData.Add(launchDateFilter);

            provider.FilterData = filterData;

            // Lets each query the provider constructs be narrowed by the chosen methodic or series
            // before it runs.
            provider.OnQueryConstructed += new Action<SubSonic.Query.SqlQuery>(provider_OnQueryConstructed);
            DeviceTasks = new VirtualizingCollection<DeviceTask>(provider);

            DisplayName = DoneDeviceTasksListRes.DoneDeviceTasksText;
        }

        private readonly List<BasicFilterValue> filterData;

        private void provider_OnQueryConstructed(SubSonic.Query.SqlQuery query) {
            // The join is added only in series mode with a selection. If both a series and a
            // methodic are set, only the series is used: methodic A with series S filters by S
            // alone.
            if(IsShowSeries && (filterMethodic != null || filterSerie != null)){
                query.InnerJoin(DatabaseInfo.cschema.DeviceTasksDef.Id, DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask);
                if (filterSerie != null){
                    query.And(DeviceTaskMethodicsTable.IdSerieColumn).IsEqualTo(filterSerie.Id);
                }else{
                    query.And(DeviceTaskMethodicsTable.IdMethodicColumn).IsEqualTo(filterMethodic.Id);
                }
            }
        }

        void EventsManager_OnTaskCompleted(object sender, DataEventArgs<DeviceTask> e)
        {
            // A completed task opens directly in its results view with results shown (noResults
            // false).
            EditTask(e.Data, false );
        }

        void EventsManager_OnRefreshTaskList(object sender, EventArgs e)
        {
            // The row index is saved before the reload and restored afterwards, so the grid keeps
            // the same position. After deletions that position may hold a different task.
            int index = SelectedTaskIndex;
            SelectedTask = null;
            // The selection is cleared because the reloaded collection may no longer contain the
            // selected tasks.
            SelectedTaskList.Clear();
            this.DeviceTasks.Refresh();
            OnPropertyChanged("DeviceTasks");
            SelectedTaskIndex = index;
            OnPropertyChanged("SelectedTaskIndex");
        }

        #region Public Methods and Properties

        public VirtualizingCollection<DeviceTask> DeviceTasks { get; private set; }
        public int SelectedTaskIndex { get; set; }

        private DeviceTask selectedTask;
        public DeviceTask SelectedTask
        {
            get { return selectedTask; }
            set
            {
                if (selectedTask != value)
                {
                    selectedTask = value;
                    base.OnPropertyChanged<vmDoneDeviceTasksList>(o => o.SelectedTask);
                }
            }
        }

        public SafeNotifiedCollection<DeviceTask> SelectedTaskList { get; set; }

        /// <summary>
        /// Series mode makes FilterList open the methodic/series picker instead of simply
        /// reloading.
        /// </summary>
        private bool isShowSeries = false;
        public bool IsShowSeries {
            get { return isShowSeries;}
            set {
                if(isShowSeries != value){
                    isShowSeries = value;
                    OnPropertyChanged<vmDoneDeviceTasksList>(o => o.IsShowSeries);
                }
            }
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// If building the results view throws, the exception is logged and the current content
        /// stays unchanged.
        /// </summary>
        protected void EditTask(DeviceTask task, Boolean noResults)
        {
            vmDeviceTaskResults vm = null;
            try
            {
                // noResults is passed through unchanged: ViewTask passes true, while EditTask and
                // task completion pass false.
                vm = new vmDeviceTaskResults(task, noResults);
            }catch (Exception exc){ new UnknownException(exc); }
            
            if (vm != null)
                ChangeContent(vm);
        }
        #endregion

        #region Commands

        public Boolean CanDoTaskAction()
        {
            // Editing and viewing need a current task; the multi-selection list is not consulted.
            return SelectedTask != null;
        }

        public void NewTask()
        {
        }

        public void EditTask()
        {
            EditTask(SelectedTask, false);
        }

        public void ViewTask()
        { 
            EditTask(SelectedTask, true); 
        }

        public void DeleteTasks()
        {
            // Declining the confirmation leaves MinusItems unchanged.
            if(MessageBox.Show(DoneDeviceTasksListRes.ConfirmDeleteTaskMessage, Properties.Resources.WelcomeText, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Only ids are collected here. Nothing is deleted from the database until
                // ConfirmDelete runs, and Undo can withdraw the ids before then.
                foreach (DeviceTask task in SelectedTaskList)
                {
                    (DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems.Add(task.Id);
                }
                App.EventsManager.RefreshTaskList(this);
            }
        }

        public Boolean UndoCanExecute()
        {
            return (DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems.Count > 0;
        }

        public void Undo()
        {
            if ((DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems.Count > 0)
            {
                (DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems.RemoveAt((DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems.Count - 1);
                App.EventsManager.RefreshTaskList(this);
            }
        }

        public void SetCalibrationRun(DeviceTaskMethodic taskMethodic)
        {
            // SingleOrDefault throws if more than one calibration record of the series matches
            // this device. The .Value calls throw if the task's device id or the methodic's series
            // id is null.
            CalibrationTaskMethodic c = taskMethodic.Serie.CalibrationTaskMethodics.SingleOrDefault(o => o.IdDevice == taskMethodic.Task.IdDevice.Value);
            if(c == null){
                c = new CalibrationTaskMethodic() { 
                    IdDevice = taskMethodic.Task.IdDevice.Value, 
                    IdSerie = taskMethodic.IdSerie.Value
                };
            }
            
            // Whether the record is found or new, it is pointed at this methodic run and its
            // forced flag is reset to 0 before saving.
            c.IdTaskMethodic = taskMethodic.Id;
            c.IsForced = 0;
            c.Save();

            App.EventsManager.RefreshTaskList();
        }

        #endregion

        protected override void OnDispose()
        {            
            // Removing with new delegate instances works because delegates compare equal when
            // their target and method match.
            App.EventsManager.OnRefreshTaskList -= new EventHandler(EventsManager_OnRefreshTaskList);
            App.EventsManager.OnTaskCompleted -= new EventHandler<DataEventArgs<DeviceTask>>(EventsManager_OnTaskCompleted);
        }

        public void ConfirmDelete()
        {
            if ((DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems.Count > 0)
            {
                try
                {
                    ProgressBarDialog.Show();

                    // Loads every collected task in one query, by id.
                    List<DeviceTask> deleleAll = new SubSonic.Query.Select(new ROTOR_DB_dboDB().Provider).
                        From<DeviceTask>().Where(DeviceTasksTable.IdColumn).In((DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems).ExecuteTypedList<DeviceTask>();

                    foreach (DeviceTask task in deleleAll)
                    {
                        var deviceModel = App.GetDeviceModel(task.DeviceModel.Name, false);
                        // A task whose device model the app cannot supply is still deleted from
                        // the database.
                        if(deviceModel != null)
                            DeviceTaskManager.DeleteDeviceTask(deviceModel, task);
                        
                        DataBaseHelper.DeleteDeviceTask(task);
                    }
                    (DeviceTasks.ItemsProvider as ItemsProvider<DataAccess.Entities.DeviceTask>).MinusItems.Clear();
                }
                finally
                {
                    // Hidden in finally, so the dialog closes even if a deletion throws;
                    // MinusItems is cleared only after every task is processed.
                    ProgressBarDialog.Hide();
                }
            }
        }

        public Boolean CanFilterList()
        {           
            return true;
        }

        public void FilterList()
        {
            // Outside series mode, filtering only reloads the collection using the current
            // provider filters.
            if(IsShowSeries){
                vmSelectMethodicNSerie vm = new vmSelectMethodicNSerie();
                vm.OnSelected += new Action<Methodic, ReagentSerie>(vm_OnSelected);
                PopupDialog.ShowMinimized(vm);
            }else
                DeviceTasks.Refresh();
        }

        Methodic filterMethodic = null;
        ReagentSerie filterSerie = null;

        void vm_OnSelected(Methodic methodic, ReagentSerie serie)
        {
            filterMethodic = methodic;
            filterSerie = serie;
                // Clearing both the methodic and the series leaves series mode, so the refresh
                // below runs without the join.
                if (filterSerie == null && filterMethodic == null){
                    IsShowSeries = false;
                    OnPropertyChanged<vmDoneDeviceTasksList>(o => o.IsShowSeries);
                }
            
            DeviceTasks.Refresh();

        }

        public void RepeatTaskAnalyze()
        {
            // Only completed tasks in the multi-selection are re-analyzed. If none are completed,
            // the method returns before the dialog opens.
            var tasks = SelectedTaskList.Where(o => o.Status == (int)TasksLib.Process.DeviceTaskState.Complete).ToList();
            if (tasks.Count == 0)
                return;

            var data = RepeatAnalyseDialogShowmen.Show(true);

            // A null dialog result skips re-analysis entirely.
            if (data != null)
            {
                try
                {
                    ProgressBarDialog.Show();
                    foreach (DeviceTask task in tasks)
                    {
                        var allResults = DataAccess.Entities.SampleResult_ByTask.Find(cr => cr.IdTask == task.Id).ToList();

                        // Rerun and Verify results are always left out. Reject results stay only
                        // when IsIncludeRejected is set, so results with Reject and Rerun statuses
                        // give [Reject] or [] depending on that flag.
                        var results = allResults
                            .Where(result =>
                                    result.ResultStatus != (int)ResultStatus.Rerun &&
                                    result.ResultStatus != (int)ResultStatus.Verify &&
                                    (result.ResultStatus != (int)ResultStatus.Reject || data.IsIncludeRejected)
                                    ).ToArray();

                        // Repeat values are computed and applied to the filtered results first.
                        // The task-level step then also receives allResults, the unfiltered set.
                        RunResults.repeatsResults(data, results);
                        RunResults.ApplyResultsChanges(results);
                        vmDeviceTaskResults.RepeatTaskAnalyze(data, task, results, allResults);

                        // Refreshes after each task. An exception stops the remaining tasks, but
                        // tasks already processed keep their changes.
                        App.EventsManager.RefreshTaskList();
                    }
                }
                catch (Exception exc)
                {
                    new UnknownException(exc);
                }
                finally
                {
                    ProgressBarDialog.Hide();
                }
            }
        }

        

        public Boolean CanRepeatTaskAnalyze()
        {
            // Matches the filter in RepeatTaskAnalyze, so the command is enabled exactly when that
            // method would find work.
            return SelectedTaskList.Where(o => o.Status == (int)TasksLib.Process.DeviceTaskState.Complete).Count() > 0;
        }

        public BasicFilterValue getFilter(string propertyName )
        {
            // Returns the filter and removes it from filterData, so a second call with the same
            // name returns null.
            BasicFilterValue filter = filterData.FirstOrDefault(o => o.PropertyName == propertyName);
            if (filter != null)
            {
                filterData.Remove(filter);
            }

            return filter;
        }

        public void UpdateFilter(IEnumerable<BasicFilterValue> basicFilterValues)
        {
            // Only the LaunchDate entry is read, and the cast throws if that entry is not a
            // DateTimeFilterValue. A null bound leaves that end of the stored range unchanged.
            var filterdDate = (ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter.DateTimeFilterValue)basicFilterValues.FirstOrDefault(o => o.PropertyName == "LaunchDate");
            if (filterdDate != null)
            {
                if(filterdDate.MinValue != null){
                    // The statics are written rather than the filter in filterData, so the new
                    // range applies to lists created afterwards.
                    LaunchDateFrom = (DateTime)filterdDate.MinValue;
                }
                if(filterdDate.MaxValue != null){
                    LaunchDateTo = (DateTime)filterdDate.MaxValue;
                }
            }
        }
    }
}
