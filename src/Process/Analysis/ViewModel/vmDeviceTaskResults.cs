/*
 * Builds one RunData for each task methodic of a done device task, all sharing one device model.
 * Commands for a single analysis go through Selected, the results of SelectedRun, and task-wide
 * commands loop over Runs. The constructor subscribes to OnRefreshResultList and OnDispose
 * unsubscribes, so status changes published for this task id reach every run. The static
 * RepeatTaskAnalyze writes a new device task holding the repeated samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ControlLibrary.Popups;
using DataAccess.Entities;
using DataAccess.Enums;
using DeviceHighDriverLib.CommonControls;
using DeviceHighDriverLib.Helpers;
using ICSharpCode.SharpZipLib.Zip;
using Rotor.Commands;
using Rotor.Helpers;
using Rotor.Process.Analysis.View;
using Rotor.Process.Processing.ViewModel;
using Rotor.Properties;
using Rotor.Reports;
using Utilities.MVVM;

namespace Rotor.Process.Analysis.ViewModel
{
    /// <summary>
    /// The results of a done device task, one RunData per analysis: validation, repeats, recalculation, export and
    /// printing. The result commands act on the selected analysis, the task commands on all of them.
    /// </summary>
    public class vmDeviceTaskResults : MultiViewWorkspace<viewDeviceTaskResults>, IRunResultsViewModel
    {
        /// <summary>
        /// This one instance is handed to every RunData, which treats null as read-only.
        /// </summary>
        private readonly IRotorDeviceModel deviceModel;
        private RunData selectedRun;

        public vmDeviceTaskResults(DeviceTask task, bool noResults)
        {
            Task = task;
            deviceModel = App.GetDeviceModel(task.DeviceModel.Name, false);
            // Task 42 with comment "night" is shown as "42 night", and without a comment as "42".
            DisplayName = string.IsNullOrEmpty(task.Comment) ? task.Id.ToString() : string.Format("{0} {1}", task.Id, task.Comment);
            Runs = task.DeviceTaskMethodics.Select(o => new RunData(o, deviceModel)).ToList();
            // This is null when the task has no methodics, which is why the CanExecute methods
            // check Selected.
            SelectedRun = Runs.FirstOrDefault();
            MainContent.ResultsVisibility = noResults ? Visibility.Collapsed : Visibility.Visible;
            // Paired with the removal in OnDispose. Otherwise the event source would keep this
            // view model alive and keep calling it.
            App.EventsManager.OnRefreshResultList += EventsManager_OnRefreshResultList;
        }

        private void EventsManager_OnRefreshResultList(object sender, Interoperability.DataEventArgs<KeyValuePair<long, IEnumerable<SampleResult>>> e)
        {
            // Refresh events for other tasks are ignored.
            if (e.Data.Key != Task.Id)
                return;
            foreach (var run in Runs)
            {
                run.Results.RefreshStatuses(e.Data.Value);
                run.Results.OnResultListPropertyChanged();
            }
        }

        protected override void OnDispose()
        {
            App.EventsManager.OnRefreshResultList -= EventsManager_OnRefreshResultList;
        }

        public DeviceTask Task { get; private set; }

        public IList<RunData> Runs { get; private set; }

        public RunData SelectedRun
        {
            get { return selectedRun; }
            set
            {
                selectedRun = value;
                OnPropertyChanged("SelectedRun");
            }
        }

        private RunResults Selected
        {
            // The action methods below use Selected without a null check and rely on their
            // CanExecute counterpart having passed.
            get { return selectedRun == null ? null : selectedRun.Results; }
        }

        private IEnumerable<SampleResult_ByTask> AllResults
        {
            // Evaluated lazily, so each use reads the current lists and skips runs not yet loaded.
            get { return Runs.Where(o => o.Results.ResultList != null).SelectMany(o => o.Results.ResultList); }
        }

        public void EditTask()
        {
            // The content is switched only when an edit view model is returned for the task.
            var vm = vmReadyDeviceTasksList.GetEditTaskViewModel(Task);
            if (vm != null)
                ChangeContent(vm);
        }

        public bool CanExecuteValidateCommand(ValidateCommandParameter parameter)
        {
            return Selected != null && Selected.CanExecuteValidateCommand(parameter);
        }

        public bool CanExecuteValidateAllCommand(ValidateCommandParameter parameter)
        {
            return Selected != null && Selected.CanExecuteValidateAllCommand(parameter);
        }

        public bool CanExecuteSendToLisCommand()
        {
            return Selected != null && Selected.CanExecuteSendToLisCommand();
        }

        /// <summary>
        /// A task can be validated when at least one run allows validate-all for the parameter.
        /// ValidateTask then touches only those runs.
        /// </summary>
        public bool CanValidateTask(ValidateCommandParameter parameter)
        {
            return Runs.Any(o => o.Results.CanExecuteValidateAllCommand(parameter));
        }

        public void Validate(ValidateCommandParameter parameter)
        {
            Selected.Validate(parameter);
        }

        public void ValidateAll(ValidateCommandParameter parameter)
        {
            Selected.ValidateAll(parameter);
        }

        public void ValidateTask(ValidateCommandParameter parameter)
        {
            foreach (var run in Runs.Where(o => o.Results.CanExecuteValidateAllCommand(parameter)))
                run.Results.ValidateAll(parameter);
        }

        public bool CanRecalculate()
        {
            return selectedRun != null && selectedRun.CanRecalculate();
        }

        public void Recalculate()
        {
            selectedRun.Recalculate();
        }

        /// <summary>
        /// The user edits the calculation parameters of the analysis; applied ones are calculated at once.
        /// </summary>
        public void RecalculateWithoutOpeningInDeviceSoftware()
        {
            // A non-null result means the parameters were applied. The processing settings are
            // marked dirty, then the run recalculates and reloads itself.
            if (vmCalculationParameters.Show(selectedRun.TaskMethodic, Task.DeviceModel) != null)
            {
                DeviceTaskManager.SetProcSettingsDirty(deviceModel, selectedRun.TaskMethodic);
                selectedRun.Recalculate();
            }
        }

        public bool CanSaveSourceDataFile()
        {
            string folder = DeviceTaskManager.GetTaskFolder(Task);
            // Zipping is offered only when the task folder exists and holds at least one file or
            // subfolder.
            return Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any();
        }

        /// <summary>
        /// Packs the run data of the task (its folder) into a zip file the user names.
        /// </summary>
        public void SaveSourceDataFile()
        {
            // The file name is suggested from the task id, for example "42.zip" for task 42.
            var dialog = new Microsoft.Win32.SaveFileDialog { DefaultExt = "zip", Filter = "*.zip|*.zip", FileName = Task.Id + ".zip" };
            if (dialog.ShowDialog() == true)
                new FastZip().CreateZip(dialog.FileName, DeviceTaskManager.GetTaskFolder(Task), true, null);
        }

        public void RepeatAnalyze()
        {
            Selected.RepeatAnalyze();
        }

        public void RepeatAnalyze4All()
        {
            Selected.RepeatAnalyze4All();
        }

        public bool CanExecuteRepeatAnalyzeCommand()
        {
            return Selected != null && Selected.CanExecuteRepeatAnalyzeCommand();
        }

        public bool CanRepeatAnalyze4All()
        {
            return Selected != null && Selected.CanExecuteRepeatAnalyzeAllCommand();
        }

        public bool CanExecuteRepeatTaskAnalyzeCommand()
        {
            // Only complete tasks qualify, and at least one run must allow repeating all its
            // results.
            return Task.Status == (int)TasksLib.Process.DeviceTaskState.Complete && Runs.Any(o => o.Results.CanExecuteRepeatAnalyzeAllCommand());
        }

        public void RepeatTaskAnalyze()
        {
            var data = RepeatAnalyseDialogShowmen.Show(true);
            // A null result means the dialog was cancelled, so nothing changes.
            if (data == null)
                return;
            var all = AllResults.ToList();
            // Results already marked Rerun or Verify are skipped. Rejected ones are taken only
            // when the dialog asks to include them.
            var results = all.Where(o => o.ResultStatus != (int)ResultStatus.Rerun && o.ResultStatus != (int)ResultStatus.Verify
                && (o.ResultStatus != (int)ResultStatus.Reject || data.IsIncludeRejected)).ToArray();
            // Statuses are set and applied before the new task is built. The full list is passed
            // so the callee can tell whether the whole run is repeated.
            RunResults.repeatsResults(data, results);
            RunResults.ApplyResultsChanges(results);
            RepeatTaskAnalyze(data, Task, results, all);
            // Every run is reloaded for the new statuses, then the task list is refreshed for the
            // task that may have been added.
            foreach (var run in Runs)
                run.Load();
            App.EventsManager.RefreshTaskList();
        }

        /// <summary>
        /// The repeated samples are put into a new device task on the same device (with the controls of each
        /// analysis, or every position when the whole run is repeated), and their orders are linked to it. Nothing
        /// is made when the repeats are done outside (external repeat modes) or the mode forbids new tasks.
        /// </summary>
        public static void RepeatTaskAnalyze(RepeatAnalyseDialog.RepeatAnalyseData data, DeviceTask task, SampleResult_ByTask[] results, List<SampleResult_ByTask> allResults)
        {
            // Nothing is created without results to repeat, when the settings forbid new tasks or
            // use external repeats, or when an order repeat reason is chosen.
            if (results.Length == 0 || Settings.Default.IsDoNotRecreateDeviceTaskDealingWithRepeat || Settings.Default.IsExternalRepeat
                || data.OrderRepeatReason != OrderRepeatReason.NoRepeat)
                return;

            // When every result is repeated, for example 12 of 12, all positions are copied. With
            // 5 of 12, only positions of those samples and positions with no sample are copied.
            bool wholeRun = results.Length == allResults.Count;
            var newTask = new DeviceTask
            {
                Name = task.Name,
                IdDevice = task.IdDevice,
                IdDeviceModel = task.IdDeviceModel,
                IdCompatibility = task.IdCompatibility,
                Comment = string.IsNullOrEmpty(data.Comment) ? task.Comment : data.Comment,
                RotorIndex = task.RotorIndex,
                Orientation = task.Orientation
            };
            // The new task is stored only when the first methodic with repeats is reached, so no
            // empty task is written.
            bool saved = false;
            foreach (var dtm in task.DeviceTaskMethodics.ToList())
            {
                long dtmId = dtm.Id;
                var repeated = results.Where(o => o.IdTaskMethodic == dtmId).ToList();
                if (repeated.Count == 0)
                    continue;
                if (!saved)
                {
                    newTask.Save();
                    saved = true;
                }
                // newTask.Id is valid here because the task was saved above.
                var newDtm = new DeviceTaskMethodic { IdTask = newTask.Id, IdMethodic = dtm.IdMethodic, IdSerie = dtm.IdSerie, Color = dtm.Color };
                newDtm.Save();
                var samples = new HashSet<long>(repeated.Select(o => o.IdSample));
                foreach (var p in dtm.DeviceTaskMethodicPositions.Where(o => wholeRun || o.IdSample == null || samples.Contains(o.IdSample.Value)).ToList())
                {
                    // Each copied position gets its own new ReagentRepeat for the same reagent
                    // instead of sharing the old record.
                    var repeat = p.ReagentRepeat == null ? null : new ReagentRepeat { IdReagent = p.ReagentRepeat.IdReagent };
                    if (repeat != null)
                        repeat.Save();
                    // The copy keeps the layout of the position: its number, order, row, column,
                    // mix and color.
                    new DeviceTaskMethodicPosition
                    {
                        IdTaskMethodic = newDtm.Id, PositionNum = p.PositionNum, PositionOrder = p.PositionOrder, IdSample = p.IdSample,
                        IdReagentRepeat = repeat == null ? (long?)null : repeat.Id, IdReactionMix = p.IdReactionMix, Color = p.Color, RowIndex = p.RowIndex, ColumnIndex = p.ColumnIndex
                    }.Save();
                }
                // The orders of the repeated results move to the new methodic, so they follow the
                // repeat.
                foreach (var r in repeated)
                {
                    var order = r.Order;
                    order.IdTaskMethodic = newDtm.Id;
                    order.Save();
                }
            }
            // Notification happens only when a task was actually written.
            if (saved)
                DeviceTaskManager.OnTaskSaved(newTask);
        }

        public bool CanExecuteViewOldResults()
        {
            return Selected != null && Selected.CanExecuteViewOldResults();
        }

        public void ViewOldResults()
        {
            Selected.ViewOldResults();
        }

        public void ShowSampleGraphResults(SampleResult_ByTask result)
        {
            // The result is selected first because ShowSampleGraphResults works on the selected
            // result.
            Selected.SelectedResut = result;
            Selected.ShowSampleGraphResults();
        }

        /// <summary>
        /// Writes the detailed results of the analysis to a CSV file the user names.
        /// </summary>
        public void ExportDetailsToExcel(DeviceTaskMethodic detailedResult)
        {
            // An explicitly passed methodic wins over the selected run. With neither, nothing
            // happens.
            var dtm = detailedResult ?? (selectedRun == null ? null : selectedRun.TaskMethodic);
            if (dtm == null)
                return;
            var dialog = new Microsoft.Win32.SaveFileDialog { DefaultExt = "csv", Filter = "*.csv|*.csv", FileName = dtm.Methodic.ShortName + ".csv" };
            if (dialog.ShowDialog() == true)
            {
                // The file the user agreed to replace is removed, so the export writes a fresh
                // file.
                if (File.Exists(dialog.FileName))
                    File.Delete(dialog.FileName);
                DetailedResultsToExcelExport.Export(dtm, dialog.FileName);
            }
        }

        public bool CanCopyFakeResults()
        {
            return Selected != null && Selected.ResultList != null && Selected.ResultList.Count > 0;
        }

        /// <summary>
        /// Puts the results of the analysis on the clipboard, one sample a line with its values, tab separated.
        /// </summary>
        public void CopyFakeResults()
        {
            var text = new StringBuilder();
            foreach (var result in Selected.ResultList)
            {
                // Each line starts with the sample code. Prefix "A", number 17 and values 1.5 and
                // 2 give "A17", a tab, "1.5", a tab, "2".
                text.Append(result.Prefix).Append(result.Number).Append(result.Suffix);
                foreach (var value in result.Results)
                    text.Append('\t').Append(value.DisplayingResultValue);
                text.AppendLine();
            }
            Clipboard.SetText(text.ToString());
        }

        public void ApplyResultsChanges()
        {
            // Pending changes of every run are applied. The command is enabled when any run has
            // some.
            foreach (var run in Runs)
                run.Results.ApplyResultsChanges();
        }

        public bool CanExecuteApplyResultsChanges()
        {
            return Runs.Any(o => o.Results.CanExecuteApplyResultsChanges());
        }

        public bool CanShowComments()
        {
            return selectedRun != null && (!string.IsNullOrEmpty(selectedRun.TaskMethodic.ErrorMessage) || !string.IsNullOrEmpty(Task.Comment));
        }

        public void ShowComments()
        {
            // Joins the task comment and the analysis error on separate lines and drops empty
            // parts, so a single text shows alone.
            Shugar.ShowInfoMessage(string.Join(Environment.NewLine, new[] { Task.Comment, selectedRun.TaskMethodic.ErrorMessage }.Where(o => !string.IsNullOrEmpty(o))));
        }

        public void PrintTaskResults()
        {
            // The report covers the results of all runs, not only the selected one.
            var ids = AllResults.Select(o => o.Id).ToList();
            var vm = new vmResultListReport(vmResultListReport.FillResultTable(ids), "dsResultsList_Results",
                ReportsManager.GetReportPath(ReportsManager.DeviceTaskResultsListReport));
            var window = PopupDialog.Create(vm);
            // Shown modeless and not on top, so the results view stays usable.
            window.Topmost = false;
            window.Show();
        }

        /// <summary>
        /// Makes the selected analysis the calibration run of its serie on this device.
        /// </summary>
        public void SetCalibrationRun()
        {
            var dtm = selectedRun.TaskMethodic;
            // Without a serie on the analysis or a device on the task, nothing is stored.
            if (dtm.IdSerie == null || Task.IdDevice == null)
                return;
            // The existing calibration record is reused when there is one. Otherwise a new one is
            // made for this serie and device, and either way it is pointed at this analysis.
            var calibration = dtm.GetCalibrationTaskMethodic()
                ?? new CalibrationTaskMethodic { IdSerie = dtm.IdSerie.Value, IdDevice = Task.IdDevice.Value };
            calibration.IdTaskMethodic = dtm.Id;
            calibration.Save();
        }
    }
}
